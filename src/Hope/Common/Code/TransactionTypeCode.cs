namespace Hope.Common.Code
{
    /// <summary>
    /// Kind of an ingot (元宝) change, as the change history reports it.
    /// </summary>
    public enum TransactionTypeCode : byte
    {
    }
}
