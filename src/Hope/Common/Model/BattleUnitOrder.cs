namespace Hope.Common.Model
{
    /// <summary>
    /// Place of a unit within its row, 1 to 5 (the seats are built as (BattleUnitOrder)(byte)(i + 1)).
    /// </summary>
    public enum BattleUnitOrder : byte
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Fifth = 5
    }
}
