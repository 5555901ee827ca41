namespace Hope.Common.Model
{
    /// <summary>
    /// State of a trade stall slot. A blank slot is OnSale (0): tapping it lists a new item.
    /// </summary>
    public enum MarketSlotStatus : byte
    {
        OnSale = 0,
        Expired = 1,
        Recall = 2
    }
}
