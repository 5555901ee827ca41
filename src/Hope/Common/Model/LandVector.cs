namespace Hope.Common.Model
{
    /// <summary>
    /// A tile on the strategy map. Sent as custom type LandVector. The map is RegionBNumber regions
    /// wide and RegionANumber high, each RowInRegion rows of ColumnInRegion tiles; regions count from 1.
    /// </summary>
    public struct LandVector
    {
        public const byte RegionANumber = 10;
        public const byte RegionBNumber = 10;
        public const int RowInRegion = 4;
        public const int ColumnInRegion = 5;

        public short X;
        public short Y;

        public LandRegion Region
        {
            get { return new LandRegion((byte)(X / ColumnInRegion + 1), (byte)(Y / RowInRegion + 1)); }
        }

        public static bool operator ==(LandVector a, LandVector b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(LandVector a, LandVector b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is LandVector other && this == other;
        }

        public override int GetHashCode()
        {
            return X << 16 | (ushort)Y;
        }

        public LandVector(short x, short y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
