namespace Hope.Common.Code
{
    /// <summary>
    /// Keys of the character detail (SubEventCode.CharAttribute).
    /// </summary>
    public enum Parameter : byte
    {
        CharLevel = 1,
        CharType = 2,
        AttributeData = 3,
        Exp = 4,
        ExpMax = 5,
        CountryTypeCode = 6
    }
}
