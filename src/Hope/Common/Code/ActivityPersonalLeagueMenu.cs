namespace Hope.Common.Code
{
    /// <summary>
    /// The personal league's menu actions, sent as a byte with the activity id in 个人联赛_菜单.
    /// </summary>
    public enum ActivityPersonalLeagueMenu : byte
    {
        返回 = 1,
        自动挑战 = 2,
        取消匹配 = 3
    }
}
