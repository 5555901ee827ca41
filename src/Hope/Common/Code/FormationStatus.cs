namespace Hope.Common.Code
{
    /// <summary>
    /// A march's state, sent as a byte; a recall sends 召回 or 返回.
    /// </summary>
    public enum FormationStatus : byte
    {
        召回 = 1,
        返回 = 2
    }
}
