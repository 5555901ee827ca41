namespace Hope.Common.Code
{
    /// <summary>
    /// A siege city's kind (table CityObject, column Category), sent as a byte; the server names the values.
    /// </summary>
    public enum CityCategoryTypeCode : byte
    {
    }
}
