using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A faction, as the faction info replies send it. The codes are those of a faction list row.
    /// </summary>
    public class FactionEntity
    {
        [NetworkDataMember(Code = 2)] public string Name { get; set; }
        [NetworkDataMember(Code = 3)] public byte Level { get; set; }
        [NetworkDataMember(Code = 4)] public string Announcement { get; set; }
        [NetworkDataMember(Code = 5)] public byte JoinedAmount { get; set; }
        [NetworkDataMember(Code = 6)] public byte MaxAmount { get; set; }
        [NetworkDataMember(Code = 9)] public int FactionBattleScore { get; set; }
        [NetworkDataMember(Code = 10)] public int Cost { get; set; }
        [NetworkDataMember(Code = 11)] public int Contribution { get; set; }
    }
}
