using System;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Meta.Model;
using Hope.Common.Model;

namespace Hope.Common.Models
{
    /// <summary>
    /// A map cut into square tiles of TileSize world units, row by row from (0, 0). The tiles are
    /// made once, so the same MapRegion stands for a tile every time it is asked for.
    /// </summary>
    public class GameMap
    {
        public const float TileSize = 5.12f;

        public MapObject Meta { get; }

        /// <summary>
        /// The whole map, (0, 0) to Meta.Size.
        /// </summary>
        public BoundingBox Area { get; }

        public int Columns { get; }
        public int Rows { get; }

        /// <summary>
        /// Every tile, ordered by Index.
        /// </summary>
        public IReadOnlyList<MapRegion> Regions => regions;

        private readonly List<MapRegion> regions = new List<MapRegion>();

        public GameMap(MapObject meta)
        {
            Meta = meta;
            Area = new BoundingBox { Min = new Vector(0, 0), Max = meta.Size };
            Columns = (int)Math.Ceiling(meta.Size.X / TileSize);
            Rows = (int)Math.Ceiling(meta.Size.Y / TileSize);
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    regions.Add(new MapRegion(meta, x, y, y * Columns + x));
                }
            }
        }

        /// <summary>
        /// The tiles that overlap the box.
        /// </summary>
        public List<MapRegion> GetRegions(BoundingBox box)
        {
            return regions.Where(r => r.Bounds.Overlaps(box)).ToList();
        }
    }
}
