namespace Hope.Common.Code
{
    /// <summary>
    /// Keys of one battle video record. ActionType is key 0: a record without it plays as Static.
    /// The others stay clear of the unit snapshot keys (1 to 16) that an enter record carries.
    /// </summary>
    public enum BattleParameterCode : byte
    {
        ActionType = 0,
        ShowType = 20,
        Hp = 21,
        Mp = 22,
        ActionMessage = 23,
        BuffInfo = 24,
        ActorId = 25,
        TargetId = 26,
        Delay = 27,
        Duration = 28,
        EffectId = 29,
        AoeCamp = 30
    }
}
