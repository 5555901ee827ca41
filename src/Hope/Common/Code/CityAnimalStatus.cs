namespace Hope.Common.Code
{
    /// <summary>
    /// A general's state in a city siege, sent as a byte.
    /// </summary>
    public enum CityAnimalStatus : byte
    {
        Resting = 1,
        Battle = 2,
        Attack = 3,
        Back = 4
    }
}
