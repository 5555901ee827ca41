using System.Collections.Generic;
using System.Linq;
using Hope.Common.Model;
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
        public string AnimalName { get; set; }
        public AnimalQualityTypeCode Quality { get; set; }
        public int HpInit { get; set; }
        public int MpInit { get; set; }
        public int ApInit { get; set; }
        public int SpInit { get; set; }

        /// <summary>
        /// Growth in ten-thousandths (12500 is 1.25).
        /// </summary>
        public int GrowthMin { get; set; }
        public int GrowthMax { get; set; }

        /// <summary>
        /// The spells (id, level) the hero has at each star.
        /// </summary>
        public List<ByteItem> Star0 { get; set; } = new List<ByteItem>();
        public List<ByteItem> Star1 { get; set; } = new List<ByteItem>();
        public List<ByteItem> Star2 { get; set; } = new List<ByteItem>();
        public List<ByteItem> Star3 { get; set; } = new List<ByteItem>();
        public List<ByteItem> Star4 { get; set; } = new List<ByteItem>();
        public List<ByteItem> Star5 { get; set; } = new List<ByteItem>();

        /// <summary>
        /// The ModelObject row with ModelId, or null.
        /// </summary>
        [JsonIgnore]
        public ModelObject PrefabModel => MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == ModelId);
    }
}
