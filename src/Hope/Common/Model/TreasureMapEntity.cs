using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A treasure map prop: the map and the point it leads to.
    /// </summary>
    public class TreasureMapEntity : PropEntity
    {
        [NetworkDataMember(Code = 1)] public string Map { get; set; }
        [NetworkDataMember(Code = 2)] public int X { get; set; }
        [NetworkDataMember(Code = 3)] public int Y { get; set; }
    }
}
