using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A hero on the hero power board. A leaderboard reply sends a list of these and the player's own.
    /// </summary>
    public class AnimalPowerRankItem
    {
        [NetworkDataMember(Code = 1)] public int Rank { get; set; }
        [NetworkDataMember(Code = 2)] public string PlayerName { get; set; }
        [NetworkDataMember(Code = 4)] public int AnimalPower { get; set; }
        [NetworkDataMember(Code = 5)] public string AnimalName { get; set; }
    }
}
