/*
 * A float pair used as a point or size on a map, with component-wise + and -, exact equality and a
 * culture-independent text form. Over the wire it is the 8-byte Vector custom record.
 */
using System;
using System.Globalization;

namespace Hope.Common.Model
{
    /// <summary>
    /// A point or size on a map, in world units.
    /// </summary>
    public struct Vector : IEquatable<Vector>
    {
        public float X { get; set; }
        public float Y { get; set; }

        public Vector(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Uses float comparison, so -0 counts as zero and NaN never does.
        /// </summary>
        public bool IsZero => X == 0 && Y == 0;

        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.X + b.X, a.Y + b.Y);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            return new Vector(a.X - b.X, a.Y - b.Y);
        }

        public static bool operator ==(Vector a, Vector b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Vector a, Vector b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Vector other)
        {
            // float.Equals treats two NaNs as equal, unlike == on floats.
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y);
        }

        public override string ToString()
        {
            // The invariant culture keeps the dot as the decimal separator on every machine, e.g.
            // (1.5, 2).
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }
    }
}
