namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A castle building at one level (table SLGBuildingObject): one row per BuildingId and Level, with what the level costs.
    /// </summary>
    public class SLGBuildingObject
    {
        public int BuildingId { get; set; }
        public byte Level { get; set; }
        public int OrderId { get; set; }
        public string Name { get; set; }
        public string Sprite { get; set; }
        public string Desc { get; set; }
        public string GainDesc { get; set; }
        public string MakePropButtonName { get; set; }
        public int Duration { get; set; }
        public string RequireBuilding { get; set; }
        public byte RequireBuildingLevel { get; set; }
        public int RequireWood { get; set; }
        public int RequireGrain { get; set; }
        public int RequireMine { get; set; }
        public int RequireIron { get; set; }
    }
}
