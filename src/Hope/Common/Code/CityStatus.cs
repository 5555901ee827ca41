namespace Hope.Common.Code
{
    /// <summary>
    /// A siege city's state, sent as a byte: Compete counts down to the battle, Battle is the fight.
    /// </summary>
    public enum CityStatus : byte
    {
        Compete = 1,
        Battle = 2
    }
}
