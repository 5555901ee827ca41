using Hope.Common.Model;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A map (table MapObject).
    /// </summary>
    public class MapObject
    {
        public byte Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Width and height in world units; the map spans (0, 0) to Size.
        /// </summary>
        public Vector Size { get; set; }

        /// <summary>
        /// Asset name of the map's path graph, fog overlay and tiles.
        /// </summary>
        public string Prefab { get; set; }

        /// <summary>
        /// Background music on the map.
        /// </summary>
        public string BG1 { get; set; }

        /// <summary>
        /// Background music in a battle on the map.
        /// </summary>
        public string BG2 { get; set; }
    }
}
