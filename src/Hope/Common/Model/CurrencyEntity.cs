using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// The player's balances, as the currency update sends them.
    /// </summary>
    public class CurrencyEntity
    {
        [NetworkDataMember(Code = 1)] public long Crystal { get; set; }
        [NetworkDataMember(Code = 2)] public long Gold { get; set; }
        [NetworkDataMember(Code = 3)] public long Silver { get; set; }
        [NetworkDataMember(Code = 4)] public long Power { get; set; }
        [NetworkDataMember(Code = 5)] public long FactionBattleScore { get; set; }
    }
}
