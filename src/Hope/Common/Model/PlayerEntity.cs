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
    }
}
