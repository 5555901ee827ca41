using System;
using System.Collections.Generic;
using Hope.Common.Model;

namespace Hope.Common.Models
{
    /// <summary>
    /// An axis-aligned box from Min to Max. A box whose Min passes its Max on an axis is empty.
    /// </summary>
    public struct BoundingBox
    {
        public Vector Min { get; set; }
        public Vector Max { get; set; }

        public bool IsEmpty => Min.X > Max.X || Min.Y > Max.Y;

        /// <summary>
        /// The smallest box holding every point.
        /// </summary>
        public static BoundingBox CreateFromPoints(IEnumerable<Vector> points)
        {
            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;
            foreach (var p in points)
            {
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }

            return new BoundingBox { Min = new Vector(minX, minY), Max = new Vector(maxX, maxY) };
        }

        /// <summary>
        /// The part both boxes cover; empty when they do not meet.
        /// </summary>
        public BoundingBox IntersectWith(BoundingBox other)
        {
            return new BoundingBox
            {
                Min = new Vector(Math.Max(Min.X, other.Min.X), Math.Max(Min.Y, other.Min.Y)),
                Max = new Vector(Math.Min(Max.X, other.Max.X), Math.Min(Max.Y, other.Max.Y))
            };
        }

        /// <summary>
        /// True when the boxes share more than an edge.
        /// </summary>
        public bool Overlaps(BoundingBox other)
        {
            if (IsEmpty || other.IsEmpty)
            {
                return false;
            }

            return Min.X < other.Max.X && other.Min.X < Max.X && Min.Y < other.Max.Y && other.Min.Y < Max.Y;
        }

        public override string ToString()
        {
            return string.Format("[{0} - {1}]", Min, Max);
        }
    }
}
