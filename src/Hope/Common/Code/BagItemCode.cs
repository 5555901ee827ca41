namespace Hope.Common.Code
{
    /// <summary>
    /// Keys of one bag item in the LoadBattleProps reply.
    /// </summary>
    public enum BagItemCode : byte
    {
        ItemId = 0,
        MetaId = 1,
        Amount = 2
    }
}
