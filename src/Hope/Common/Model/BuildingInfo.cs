using Hope.Common.Code;
using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A castle building as the castle, detail, update and upgrade events send it; the table row is found by BuildingId and Level.
    /// </summary>
    public class BuildingInfo
    {
        [NetworkDataMember(Code = 1)] public int BuildingId { get; set; }
        [NetworkDataMember(Code = 2)] public byte Level { get; set; }
        [NetworkDataMember(Code = 3)] public SLGWorkingStatus WorkingStatus { get; set; }
        [NetworkDataMember(Code = 4)] public int UpgradeTotalSecond { get; set; }
    }
}
