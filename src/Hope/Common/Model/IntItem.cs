namespace Hope.Common.Model
{
    /// <summary>
    /// A byte id with an int value, e.g. a gain and its amount. Sent as custom type Gain.
    /// </summary>
    public class IntItem
    {
        public byte Id;
        public int V;
    }
}
