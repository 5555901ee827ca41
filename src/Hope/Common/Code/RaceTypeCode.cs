namespace Hope.Common.Code
{
    /// <summary>
    /// Race of a playable character.
    /// </summary>
    public enum RaceTypeCode : byte
    {
        Dwarfren = 0,
        Elf = 1
    }
}
