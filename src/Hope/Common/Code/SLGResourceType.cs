namespace Hope.Common.Code
{
    /// <summary>
    /// What a strategy-map tile holds, sent as a byte. Empty is a castle tile, None a tile not yet filled in; the others are the four resources, and each name is also the tab name and the end of the sprite name "攻城战_…".
    /// </summary>
    public enum SLGResourceType : byte
    {
        None = 0,
        Empty = 1,
        粮食 = 2,
        木材 = 3,
        矿石 = 4,
        精铁 = 5
    }
}
