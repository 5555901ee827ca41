namespace Hope.Common.Model
{
    /// <summary>
    /// Stage of a battle round; unboxed from a byte.
    /// </summary>
    public enum RoundStageTypeCode : byte
    {
        双方输入 = 0,
        指令选择 = 1
    }
}
