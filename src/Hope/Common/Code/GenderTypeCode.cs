namespace Hope.Common.Code
{
    /// <summary>
    /// Gender of a playable character (Man, WoMan) and of a model (Male, Famale).
    /// </summary>
    public enum GenderTypeCode : byte
    {
        Male = 0,
        Famale = 1,
        Man = 2,
        WoMan = 3
    }
}
