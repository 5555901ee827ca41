namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// Country (faction of the realm) of a player, a city or a companion. The hero screens name
    /// the same countries by their short names; 乱 is "no faction chosen", the same as None.
    /// </summary>
    public enum CountryTypeCode : byte
    {
        WuGuo = 0,
        QunXiong = 1,
        ShuGuo = 2,
        WeiGuo = 3,
        None = 4,
        WEI = WeiGuo,
        乱 = None,
        群 = QunXiong,
        WU = WuGuo,
        JIN = ShuGuo,
        QUN = QunXiong
    }
}
