namespace Hope.Common.Code
{
    /// <summary>
    /// State of a market (集市) stall slot as the stall list reports it; a blank slot is 摊位空闲.
    /// </summary>
    public enum BazaarStatusTypeCode : byte
    {
        摊位空闲 = 0
    }
}
