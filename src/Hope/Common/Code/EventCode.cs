namespace Hope.Common.Code
{
    /// <summary>
    /// Event codes the server pushes. EntityEvent carries a SubEventCode at key 255.
    /// </summary>
    public enum EventCode : byte
    {
        Fight = 1,
        ShowCheckPanel = 2,
        打开节点 = 3,
        HeroSetDestination = 4,
        HeroSetTargetMap = 5,
        EntityEvent = 6,
        DbEvent = 7,
        OpenUI = 8,
        GoldUpdated = 9,
        ShowPop = 10
    }
}
