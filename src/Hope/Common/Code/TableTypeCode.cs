namespace Hope.Common.Code
{
    /// <summary>
    /// Server table named by a DbEvent (key 0).
    /// </summary>
    public enum TableTypeCode : byte
    {
        Animal = 0,
        Player = 1,
        CharacterSingle = 2,
        Prop = 3,
        Activity = 4,
        TaskBarEntity = 5
    }
}
