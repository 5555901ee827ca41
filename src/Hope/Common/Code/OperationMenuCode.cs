namespace Hope.Common.Code
{
    /// <summary>
    /// Actions of a menu that the server lists as shorts; the picked one is sent back as the
    /// operation event of the same value, so the values stay clear of OperationEventCode's.
    /// </summary>
    public enum OperationMenuCode : short
    {
        使用 = 279,
        删除 = 280
    }
}
