using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A court position and who holds it; PlayerId is empty while it is vacant.
    /// </summary>
    public class PlayerOfficialPositionItemEntity
    {
        [NetworkDataMember(Code = 1)] public int PositionId { get; set; }
        [NetworkDataMember(Code = 2)] public ObjectId PlayerId { get; set; }
        [NetworkDataMember(Code = 3)] public string PlayerName { get; set; }
        [NetworkDataMember(Code = 4)] public string FactionName { get; set; }
        [NetworkDataMember(Code = 5)] public int ModelId { get; set; }
        [NetworkDataMember(Code = 6)] public int Level { get; set; }
        [NetworkDataMember(Code = 7)] public long Power { get; set; }
    }
}
