using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// One option of an NPC's menu, as the OpenUI event sends it.
    /// </summary>
    public class NpcMenuItem
    {
        [NetworkDataMember(Code = 0)] public string Title { get; set; }
        [NetworkDataMember(Code = 1)] public int ActivityTypeId { get; set; }
        [NetworkDataMember(Code = 2)] public int Code { get; set; }
    }
}
