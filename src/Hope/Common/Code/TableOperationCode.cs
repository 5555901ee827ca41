namespace Hope.Common.Code
{
    /// <summary>
    /// Change made to a server table, sent with a DbEvent (key 1).
    /// </summary>
    public enum TableOperationCode : byte
    {
        List = 0,
        Add = 1,
        Delete = 2,
        Update = 3
    }
}
