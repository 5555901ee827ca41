namespace Hope.Common.Code
{
    /// <summary>
    /// Chat channels, sent as a byte with each chat message. 小队 is the voice panel's name for the
    /// team channel 队伍, so both share one value.
    /// </summary>
    public enum ChatChannelTypeCode : byte
    {
        当前 = 0,
        队伍 = 1,
        小队 = 1,
        帮派 = 2,
        世界 = 3,
        系统 = 4,
        综合 = 5
    }
}
