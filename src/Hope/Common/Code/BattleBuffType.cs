namespace Hope.Common.Code
{
    /// <summary>
    /// Buff on a battle unit; the keys of a unit's buff dictionary.
    /// </summary>
    public enum BattleBuffType : byte
    {
        灼烧 = 0,
        加攻 = 1,
        加防 = 2,
        眩晕 = 3,
        加速 = 4
    }
}
