namespace Hope.Common.Code
{
    /// <summary>
    /// Keys of one companion in the LoadBattleAnimals reply.
    /// </summary>
    public enum AnimalParameterCode : byte
    {
        Id = 0,
        MetaId = 1,
        NickName = 2,
        Level = 3,
        Active = 4,
        Status = 5
    }
}
