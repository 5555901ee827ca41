namespace Hope.Common.Model
{
    /// <summary>
    /// A tile on the strategy map. Sent as custom type LandVector.
    /// </summary>
    public struct LandVector
    {
        public short X;
        public short Y;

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
