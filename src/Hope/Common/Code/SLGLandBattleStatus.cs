namespace Hope.Common.Code
{
    /// <summary>
    /// Whether a strategy-map tile is being fought over, sent as a byte.
    /// </summary>
    public enum SLGLandBattleStatus : byte
    {
        None = 0
    }
}
