namespace Hope.Common.Model
{
    /// <summary>
    /// The kind of upgrade worn on an equipment slot: a divine weapon (神兵) or an artifact (仙器).
    /// </summary>
    public enum EquipmentTypeCode : byte
    {
        神兵 = 1,
        仙器 = 2
    }
}
