namespace Hope.Common.Model
{
    /// <summary>
    /// The slot an equipment item is worn in; sent as a byte.
    /// </summary>
    public enum EquipmentPartTypeCode : byte
    {
        武器 = 1,
        头盔 = 2,
        铠甲 = 3,
        腰带 = 4,
        靴子 = 5,
        饰品 = 6
    }
}
