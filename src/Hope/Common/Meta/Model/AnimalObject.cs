using System.Linq;
using Newtonsoft.Json;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A companion kind (table AnimalObject). Its model is named by id.
    /// </summary>
    public class AnimalObject
    {
        public int Id { get; set; }
        public int ModelId { get; set; }
        public CountryTypeCode Country { get; set; }

        /// <summary>
        /// The ModelObject row with ModelId, or null.
        /// </summary>
        [JsonIgnore]
        public ModelObject PrefabModel => MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == ModelId);
    }
}
