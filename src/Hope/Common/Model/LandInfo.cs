/*
 * Describes one strategy-map tile for the client: its position, owner and faction, level, resource
 * kind, battle state, speeds, and remaining and collected totals. All of them are network
 * properties that BinaryCodec reads and writes.
 */
using Hope.Common.Code;
using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A strategy-map tile as the outer-map, tile-detail and tile-update events send it.
    /// </summary>
    public class LandInfo
    {
        /// <summary>
        /// Travels as the LandVector custom record: an Int32 length of 4, then two shorts.
        /// </summary>
        [NetworkDataMember(Code = 1)] public LandVector Lv { get; set; }
        /// <summary>
        /// ObjectId is a value type, so it has no null flag and always takes 12 bytes.
        /// </summary>
        [NetworkDataMember(Code = 2)] public ObjectId MasterId { get; set; }
        [NetworkDataMember(Code = 3)] public string MasterName { get; set; }
        [NetworkDataMember(Code = 4)] public ObjectId FactionId { get; set; }
        [NetworkDataMember(Code = 5)] public string FactionShortName { get; set; }
        [NetworkDataMember(Code = 6)] public byte Level { get; set; }
        [NetworkDataMember(Code = 7)] public SLGResourceType ResourceType { get; set; }
        [NetworkDataMember(Code = 8)] public SLGLandBattleStatus BattleStatus { get; set; }
        [NetworkDataMember(Code = 9)] public int BaseSpeed { get; set; }
        [NetworkDataMember(Code = 10)] public int ExtraSpeed { get; set; }
        [NetworkDataMember(Code = 11)] public float TotalRemain { get; set; }
        [NetworkDataMember(Code = 12)] public float TotalCollected { get; set; }
    }
}
