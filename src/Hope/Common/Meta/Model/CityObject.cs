using Hope.Common.Code;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A city that factions besiege (table CityObject).
    /// </summary>
    public class CityObject
    {
        public short Id { get; set; }
        public string Name { get; set; }
        public CityCategoryTypeCode Category { get; set; }
        public string Icon { get; set; }
        public string AwardContent { get; set; }
    }
}
