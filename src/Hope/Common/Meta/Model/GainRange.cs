using System.Linq;
using Newtonsoft.Json;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// The highest value a divine weapon or artifact can give one gain; the gain is the GainObject
    /// row GainId.
    /// </summary>
    public class GainRange
    {
        public byte GainId { get; set; }
        public int Max { get; set; }

        [JsonIgnore]
        public GainObject Gain => MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == GainId);
    }
}
