namespace Hope.Common.Model
{
    /// <summary>
    /// A byte id with a byte value, e.g. a spell and its level. Sent as custom type Spell.
    /// </summary>
    public class ByteItem
    {
        public byte Id;
        public byte V;
    }
}
