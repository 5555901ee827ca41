using System.Collections.Generic;
using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// The signed-in player's character, as the Player (CharacterSingle) table sends it.
    /// </summary>
    public class PlayerEntity
    {
        [NetworkDataMember(Code = 1)] public int Level { get; set; }
        [NetworkDataMember(Code = 2)] public CreatureAttribute Attribute { get; set; }
        [NetworkDataMember(Code = 3)] public string Name { get; set; }
        [NetworkDataMember(Code = 4)] public byte CharacterType { get; set; }
        [NetworkDataMember(Code = 5)] public List<IntItem> Gains { get; set; } = new List<IntItem>();
    }
}
