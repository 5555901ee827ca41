namespace Hope.Common.Model
{
    /// <summary>
    /// A region of the strategy map. Sent as custom type LandRegion.
    /// </summary>
    public struct LandRegion
    {
        public byte RegionX;
        public byte RegionY;

        public LandRegion(byte regionX, byte regionY)
        {
            RegionX = regionX;
            RegionY = regionY;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", RegionX, RegionY);
        }
    }
}
