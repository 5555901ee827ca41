/*
 * Carries the player's balances and castle stocks as one network record, each property tagged with
 * a distinct member code from 1 to 10.
 */
using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// The player's balances, as the currency update sends them, with the castle's resources and
    /// soldiers.
    /// </summary>
    public class CurrencyEntity
    {
        [NetworkDataMember(Code = 1)] public int Crystal { get; set; }
        /// <summary>
        /// Gold through FactionBattleScore are long, while Crystal and the castle counts are int,
        /// so the two groups hold different ranges.
        /// </summary>
        [NetworkDataMember(Code = 2)] public long Gold { get; set; }
        [NetworkDataMember(Code = 3)] public long Silver { get; set; }
        [NetworkDataMember(Code = 4)] public long Power { get; set; }
        [NetworkDataMember(Code = 5)] public long FactionBattleScore { get; set; }
        /// <summary>
        /// Codes 6 to 10 are the castle's resources and soldiers.
        /// </summary>
        [NetworkDataMember(Code = 6)] public int Wood { get; set; }
        [NetworkDataMember(Code = 7)] public int Iron { get; set; }
        [NetworkDataMember(Code = 8)] public int Mine { get; set; }
        [NetworkDataMember(Code = 9)] public int Grain { get; set; }
        [NetworkDataMember(Code = 10)] public int Soldier { get; set; }
    }
}
