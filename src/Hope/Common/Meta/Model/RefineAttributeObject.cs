using System.Collections.Generic;
using System.Linq;
using Hope.Common.Model;
using Newtonsoft.Json;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// The refine (炼化) ranges of one equipment part (table RefineAttributeObject).
    /// </summary>
    public class RefineAttributeObject
    {
        public EquipmentPartTypeCode Part { get; set; }
        public List<RefineRange> RefineRanges { get; set; } = new List<RefineRange>();
    }

    /// <summary>
    /// The highest value a refine can give one gain; the gain is the GainObject row GainId.
    /// </summary>
    public class RefineRange
    {
        public byte GainId { get; set; }
        public int HighMax { get; set; }

        [JsonIgnore]
        public GainObject Gain => MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == GainId);
    }
}
