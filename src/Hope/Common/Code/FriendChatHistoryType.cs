namespace Hope.Common.Code
{
    /// <summary>
    /// Who wrote a line of a friend chat, sent as a byte; Self is the player's own line.
    /// </summary>
    public enum FriendChatHistoryType : byte
    {
        Self = 0
    }
}
