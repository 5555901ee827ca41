using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A player as a pick list row: who, in which faction, drawn with which model.
    /// </summary>
    public class PlayerBaseInfo
    {
        [NetworkDataMember(Code = 1)] public ObjectId PlayerId { get; set; }
        [NetworkDataMember(Code = 2)] public string PlayerName { get; set; }
        [NetworkDataMember(Code = 3)] public string FactionName { get; set; }
        [NetworkDataMember(Code = 4)] public int ModelId { get; set; }
    }
}
