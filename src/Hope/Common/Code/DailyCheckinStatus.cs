namespace Hope.Common.Code
{
    /// <summary>
    /// A check-in day's state as the reward list (3105) sends it, as a byte; other values can't be claimed.
    /// </summary>
    public enum DailyCheckinStatus : byte
    {
        可领取 = 1,
        补签 = 2
    }
}
