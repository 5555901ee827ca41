using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A faction on the faction battle board. A leaderboard reply sends a list of these and the player's own.
    /// </summary>
    public class FactionScoreRankItem
    {
        [NetworkDataMember(Code = 1)] public int Rank { get; set; }
        [NetworkDataMember(Code = 3)] public string FactionName { get; set; }
        [NetworkDataMember(Code = 4)] public int Score { get; set; }
    }
}
