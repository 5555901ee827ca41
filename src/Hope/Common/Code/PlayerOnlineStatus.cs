namespace Hope.Common.Code
{
    /// <summary>
    /// A friend's online status as the friend list and 好友_上线 send it, as a byte.
    /// </summary>
    public enum PlayerOnlineStatus : byte
    {
        在线 = 1
    }
}
