namespace Hope.Common.Code
{
    /// <summary>
    /// A currency the currency bar shows.
    /// </summary>
    public enum CurrencyTypeCode : byte
    {
        Gold = 1,
        FactionBattleScore = 2
    }
}
