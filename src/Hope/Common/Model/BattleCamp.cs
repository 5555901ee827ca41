namespace Hope.Common.Model
{
    /// <summary>
    /// Side of a battle; unboxed from a byte.
    /// </summary>
    public enum BattleCamp : byte
    {
        Attacker = 0,
        Defender = 1
    }
}
