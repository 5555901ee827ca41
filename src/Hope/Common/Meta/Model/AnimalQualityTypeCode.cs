namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// Quality of a hero kind, one to five (the colours 品质1..品质5 of GameSettings); the hero
    /// screens show its name.
    /// </summary>
    public enum AnimalQualityTypeCode : byte
    {
        普通 = 1,
        优秀 = 2,
        精良 = 3,
        史诗 = 4,
        传说 = 5
    }
}
