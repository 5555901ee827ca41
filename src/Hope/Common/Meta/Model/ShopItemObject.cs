using System.Linq;
using Hope.Common.Code;
using Newtonsoft.Json;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A prop a shop sells (table ShopItemObject); the prop is the PropObject row PropId.
    /// </summary>
    public class ShopItemObject
    {
        public int Id { get; set; }
        public string ShopName { get; set; }

        /// <summary>
        /// Name of the NPC (NpcObject) whose shop sells the prop.
        /// </summary>
        public string SellerName { get; set; }
        public short PropId { get; set; }
        public int Price { get; set; }
        public CurrencyTypeCode CurrencyType { get; set; }

        [JsonIgnore]
        public PropObject PropMeta => MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == PropId);
    }
}
