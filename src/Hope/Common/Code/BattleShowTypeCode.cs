namespace Hope.Common.Code
{
    /// <summary>
    /// What a battle record shows over a fighter.
    /// </summary>
    public enum BattleShowTypeCode : byte
    {
        Round = 0,
        Result = 1
    }
}
