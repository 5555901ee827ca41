namespace Hope.Common.Code
{
    /// <summary>
    /// A castle building's work, sent as a byte. The castle list prays when 建造中 or 升级中 runs out; the upgrade screen counts down while Upgrade_Waiting or Upgrade_Working.
    /// </summary>
    public enum SLGWorkingStatus : byte
    {
        Idle = 0,
        建造中 = 1,
        升级中 = 2,
        Upgrade_Waiting = 3,
        Upgrade_Working = 4
    }
}
