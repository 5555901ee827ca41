namespace Hope.Common.Code
{
    /// <summary>
    /// Keys of one battle video record. ActionType is key 0: a record without it plays as Static.
    /// </summary>
    public enum BattleParameterCode : byte
    {
        ActionType = 0,
        ShowType = 1,
        Hp = 2,
        Mp = 3,
        ActionMessage = 4,
        BuffInfo = 5,
        ActorId = 6,
        TargetId = 7,
        Delay = 8,
        Duration = 9,
        EffectId = 10,
        AoeCamp = 11
    }
}
