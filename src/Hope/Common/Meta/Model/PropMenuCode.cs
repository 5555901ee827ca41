namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// An action a prop's menu offers (PropObject.ActionCodes); sent as a byte.
    /// </summary>
    public enum PropMenuCode : byte
    {
        使用 = 1,
        装备 = 2
    }
}
