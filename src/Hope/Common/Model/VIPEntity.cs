using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// The player's official rank and the ingots paid and donated towards the next one.
    /// </summary>
    public class VIPEntity
    {
        [NetworkDataMember(Code = 1)] public int Level { get; set; }
        [NetworkDataMember(Code = 2)] public int PayYB { get; set; }
        [NetworkDataMember(Code = 3)] public int DonateYB { get; set; }
    }
}
