namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// Country (faction of the realm) of a player, a city or a companion.
    /// </summary>
    public enum CountryTypeCode : byte
    {
        WuGuo = 0,
        QunXiong = 1,
        ShuGuo = 2,
        WeiGuo = 3,
        None = 4,
        WEI = 5,
        乱 = 6,
        群 = 7,
        WU = 8,
        JIN = 9,
        QUN = 10
    }
}
