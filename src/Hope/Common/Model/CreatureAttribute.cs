using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// Attributes of a creature (hero or companion). Sent as custom type CreatureAttribute.
    /// </summary>
    public class CreatureAttribute
    {
        [NetworkDataMember(Code = 1)] public int Hp { get; set; }
        [NetworkDataMember(Code = 2)] public int HpMax { get; set; }
        [NetworkDataMember(Code = 3)] public int Mp { get; set; }
        [NetworkDataMember(Code = 4)] public int MpMax { get; set; }
        [NetworkDataMember(Code = 5)] public int Ap { get; set; }
        [NetworkDataMember(Code = 6)] public int Sp { get; set; }
        [NetworkDataMember(Code = 7)] public int Df { get; set; }
        [NetworkDataMember(Code = 8)] public int Mf { get; set; }
    }
}
