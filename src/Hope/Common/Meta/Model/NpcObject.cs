using System.Linq;
using Hope.Common.Model;
using Newtonsoft.Json;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A computer character standing on a map (table NpcObject). Its map and model are named by id.
    /// </summary>
    public class NpcObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public byte MapId { get; set; }
        public int ModelId { get; set; }
        public Vector Position { get; set; }
        public bool ShowInMiniMap { get; set; }

        /// <summary>
        /// The MapObject row with MapId, or null.
        /// </summary>
        [JsonIgnore]
        public MapObject Map => MetaTable<MapObject>.ItemList.FirstOrDefault(p => p.Id == MapId);

        /// <summary>
        /// The ModelObject row with ModelId, or null.
        /// </summary>
        [JsonIgnore]
        public ModelObject Model => MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == ModelId);
    }
}
