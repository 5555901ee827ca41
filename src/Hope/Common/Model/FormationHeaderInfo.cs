using Hope.Common.Code;
using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A march as a queue row: the queue events send one, the full refresh lists of them. PastSecond of TotalSecond has gone by.
    /// </summary>
    public class FormationHeaderInfo
    {
        [NetworkDataMember(Code = 1)] public ObjectId FormationId { get; set; }
        [NetworkDataMember(Code = 2)] public FormationAction FormationAction { get; set; }
        [NetworkDataMember(Code = 3)] public FormationStatus FormationStatus { get; set; }
        [NetworkDataMember(Code = 4)] public SLGResourceType ResourceType { get; set; }
        [NetworkDataMember(Code = 5)] public int TotalSecond { get; set; }
        [NetworkDataMember(Code = 6)] public int PastSecond { get; set; }
    }
}
