namespace Assets.Scripts.视图
{
    /// <summary>
    /// How a unit's floating message is shown.
    /// </summary>
    public enum ClientMessageStyle : byte
    {
        普通喊话 = 0,
        轻度缩放 = 1,
        重度缩放 = 2
    }
}
