namespace Hope.Common.Code
{
    /// <summary>
    /// Actions of a menu that the server lists as shorts; the picked one is sent back as the
    /// operation event of the same value, so the values stay clear of OperationEventCode's, and
    /// they fit a byte, as 视图_活动详情 sends them in 道具操作.
    /// </summary>
    public enum OperationMenuCode : short
    {
        使用 = 254,
        删除 = 255
    }
}
