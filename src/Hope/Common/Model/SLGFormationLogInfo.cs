using System;
using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A march report's summary, as a report-list row and the detail's brief.
    /// </summary>
    public class SLGFormationLogInfo
    {
        [NetworkDataMember(Code = 1)] public ObjectId Id { get; set; }
        [NetworkDataMember(Code = 2)] public string Title { get; set; }
        [NetworkDataMember(Code = 3)] public string Content { get; set; }
        [NetworkDataMember(Code = 4)] public bool Win { get; set; }
        [NetworkDataMember(Code = 5)] public DateTime CreatedAt { get; set; }
        [NetworkDataMember(Code = 6)] public LandVector LandVector { get; set; }
    }
}
