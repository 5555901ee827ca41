namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// The kind of a court position (table OfficialPositionObject, column Type). The home screen sorts by 国王, 正职 and 副职, the castle screen by 特殊, 正面 and 负面.
    /// </summary>
    public enum OfficialPositionType : byte
    {
        国王 = 1,
        正职 = 2,
        副职 = 3,
        特殊 = 4,
        正面 = 5,
        负面 = 6
    }
}
