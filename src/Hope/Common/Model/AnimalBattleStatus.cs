namespace Hope.Common.Model
{
    /// <summary>
    /// Where a companion stands in the current battle (AnimalParameterCode.Status of LoadBattleAnimals).
    /// </summary>
    public enum AnimalBattleStatus : byte
    {
        Idle = 0,
        Fight = 1,
        Call = 2
    }
}
