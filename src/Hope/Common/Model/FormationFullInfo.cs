using Hope.Common.Code;
using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A march in full, as the march-detail event sends it: the header's fields, then where it set out from and where it goes.
    /// </summary>
    public class FormationFullInfo
    {
        [NetworkDataMember(Code = 1)] public ObjectId FormationId { get; set; }
        [NetworkDataMember(Code = 2)] public FormationAction FormationAction { get; set; }
        [NetworkDataMember(Code = 3)] public FormationStatus FormationStatus { get; set; }
        [NetworkDataMember(Code = 4)] public int TotalSecond { get; set; }
        [NetworkDataMember(Code = 5)] public int PastSecond { get; set; }
        [NetworkDataMember(Code = 6)] public LandVector OwnerVector { get; set; }
        [NetworkDataMember(Code = 7)] public string OwnerName { get; set; }
        [NetworkDataMember(Code = 8)] public string OwnerFactionShortName { get; set; }
        [NetworkDataMember(Code = 9)] public LandVector TargetVector { get; set; }
        [NetworkDataMember(Code = 10)] public string TargetName { get; set; }
        [NetworkDataMember(Code = 11)] public string TargetFactionShortName { get; set; }
        [NetworkDataMember(Code = 12)] public int TotalSoldierAmount { get; set; }
    }
}
