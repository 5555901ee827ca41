using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A player on the castle level board. A leaderboard reply sends a list of these and the player's own.
    /// </summary>
    public class SLGCastleRankItem
    {
        [NetworkDataMember(Code = 1)] public int Rank { get; set; }
        [NetworkDataMember(Code = 2)] public string PlayerName { get; set; }
        [NetworkDataMember(Code = 3)] public string FactionName { get; set; }
        [NetworkDataMember(Code = 4)] public int Level { get; set; }
    }
}
