namespace Hope.Common.Code
{
    /// <summary>
    /// What a march does, sent as a byte; each name is also a report tab.
    /// </summary>
    public enum FormationAction : byte
    {
        进攻 = 1,
        采集 = 2,
        侦查 = 3
    }
}
