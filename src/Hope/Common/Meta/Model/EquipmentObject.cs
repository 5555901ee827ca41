using System.Collections.Generic;
using Hope.Common.Model;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// One level of the equipment worn on one part (table EquipmentObject): its base gains for the
    /// player and for a companion.
    /// </summary>
    public class EquipmentObject
    {
        public int Id { get; set; }
        public EquipmentPartTypeCode Part { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public string Icon { get; set; }
        public List<IntItem> PlayerBaseGain { get; set; } = new List<IntItem>();
        public List<IntItem> AnimalBaseGain { get; set; } = new List<IntItem>();
    }
}
