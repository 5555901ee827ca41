namespace Hope.Common.Model
{
    /// <summary>
    /// Attributes of a creature (hero or companion). Sent as custom type CreatureAttribute.
    /// </summary>
    public class CreatureAttribute
    {
        public int Hp { get; set; }
        public int HpMax { get; set; }
        public int Mp { get; set; }
        public int MpMax { get; set; }
    }
}
