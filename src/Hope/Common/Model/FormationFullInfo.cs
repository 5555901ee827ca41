using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A march in full, as the march-detail event sends it: the header's fields, then where it set out from and where it goes.
    /// </summary>
    public class FormationFullInfo : FormationHeaderInfo
    {
        [NetworkDataMember(Code = 7)] public LandVector OwnerVector { get; set; }
        [NetworkDataMember(Code = 8)] public string OwnerName { get; set; }
        [NetworkDataMember(Code = 9)] public string OwnerFactionShortName { get; set; }
        [NetworkDataMember(Code = 10)] public LandVector TargetVector { get; set; }
        [NetworkDataMember(Code = 11)] public string TargetName { get; set; }
        [NetworkDataMember(Code = 12)] public string TargetFactionShortName { get; set; }
        [NetworkDataMember(Code = 13)] public int TotalSoldierAmount { get; set; }
    }
}
