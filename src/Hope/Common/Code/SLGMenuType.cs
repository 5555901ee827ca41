namespace Hope.Common.Code
{
    /// <summary>
    /// A tile menu entry, sent by the server as a byte id and sent back when chosen; the id is the value.
    /// </summary>
    public enum SLGMenuType : byte
    {
    }
}
