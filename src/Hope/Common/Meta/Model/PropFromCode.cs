namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// Where a prop is obtained; sent as a byte when the player picks the source.
    /// </summary>
    public enum PropFromCode : byte
    {
        商城 = 1,
        任务 = 2
    }
}
