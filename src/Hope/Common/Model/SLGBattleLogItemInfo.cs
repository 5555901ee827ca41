/*
 * Holds one side's figures for a battle report as network properties, written by BinaryCodec's
 * member path: a null flag, a one-byte member count, then each value. A reader whose type has a
 * different member count throws InvalidDataException, so both ends must keep this class's members
 * in step.
 */
using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// One side of a battle report: who fought, with how much, what it lost and what it took.
    /// </summary>
    public class SLGBattleLogItemInfo
    {
        /// <summary>
        /// It has no null flag on the wire, so it always takes 12 bytes.
        /// </summary>
        [NetworkDataMember(Code = 1)] public ObjectId OwnerId { get; set; }
        [NetworkDataMember(Code = 2)] public string OwnerName { get; set; }
        [NetworkDataMember(Code = 3)] public string FactionShortName { get; set; }
        /// <summary>
        /// Sent as its custom record, which is eight bytes with the length prefix.
        /// </summary>
        [NetworkDataMember(Code = 4)] public LandVector LandVector { get; set; }
        [NetworkDataMember(Code = 5)] public int PlayerAmount { get; set; }
        [NetworkDataMember(Code = 6)] public int AnimalAmount { get; set; }
        [NetworkDataMember(Code = 7)] public int SoldierTotalAmount { get; set; }
        [NetworkDataMember(Code = 8)] public int SoldierEliminateAmount { get; set; }
        [NetworkDataMember(Code = 9)] public int SoldierLoseAmount { get; set; }
        [NetworkDataMember(Code = 10)] public int SoldierHurtAmount { get; set; }
        [NetworkDataMember(Code = 11)] public int SoldierAliveAmount { get; set; }
        [NetworkDataMember(Code = 12)] public int GetGrain { get; set; }
        [NetworkDataMember(Code = 13)] public int GetWood { get; set; }
    }
}
