namespace Hope.Common.Model
{
    /// <summary>
    /// Row of a battle seat. 第二排 is the back row, so Back names the same row.
    /// </summary>
    public enum BattleRow : byte
    {
        第一排 = 0,
        第二排 = 1,
        Back = 第二排
    }
}
