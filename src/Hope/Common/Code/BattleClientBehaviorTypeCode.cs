namespace Hope.Common.Code
{
    /// <summary>
    /// Behaviour of one battle video record, read as a byte from BattleParameterCode.ActionType (key 0).
    /// </summary>
    public enum BattleClientBehaviorTypeCode : byte
    {
        Static = 0,
        MeleeAttack = 1,
        RangeAttack = 2,
        Hurt = 3,
        Leave = 4,
        Enter = 5,
        Reset = 6,
        KillOne = 7,
        KillAll = 8,
        开山斩 = 9,
        横扫千军 = 10,
        天雷怒火 = 11,
        龙啸九天 = 12,
        Video = 13,
        QuitVideoMode = 14,
        Keep = 15,
        物理攻击 = 16,
        None = 17,
        Combat = 18,
        进场行为 = Enter,
        开山斩行为 = 开山斩,
        横扫千军行为 = 横扫千军,
        近战攻击行为 = MeleeAttack,
        远程攻击行为 = RangeAttack,
        复位行为 = Reset,
        离场行为 = Leave,
        被攻击行为 = Hurt
    }
}
