using Hope.Common.Meta.Model;
using Hope.Common.Model;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Hope.Common.Models
{
    /// <summary>
    /// One tile of a GameMap: column X, row Y, and Index (Y * columns + X), which names its
    /// picture "{Prefab}_{Index}.png". The client keeps the tile's loaded sprite and object here.
    /// </summary>
    public class MapRegion
    {
        public MapObject MapMeta { get; }
        public int X { get; }
        public int Y { get; }
        public int Index { get; }

        /// <summary>
        /// The tile's area in world units.
        /// </summary>
        public BoundingBox Bounds { get; }

        public AsyncOperationHandle<Sprite> SpriteHandler;
        public GameObject GameObject;

        public MapRegion(MapObject mapMeta, int x, int y, int index)
        {
            MapMeta = mapMeta;
            X = x;
            Y = y;
            Index = index;
            Bounds = new BoundingBox
            {
                Min = new Vector(x * GameMap.TileSize, y * GameMap.TileSize),
                Max = new Vector((x + 1) * GameMap.TileSize, (y + 1) * GameMap.TileSize)
            };
        }

        public override string ToString()
        {
            return string.Format("{0}_{1}_{2}", MapMeta.Prefab, X, Y);
        }
    }
}
