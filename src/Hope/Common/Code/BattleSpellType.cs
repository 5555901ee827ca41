namespace Hope.Common.Code
{
    /// <summary>
    /// Kind of a battle spell effect; buff and debuff effects stay until removed.
    /// </summary>
    public enum BattleSpellType : byte
    {
        增益状态 = 0,
        减益状态 = 1
    }
}
