/// <summary>
/// Who a battle instruction is for; sent to the server as a byte.
/// </summary>
public enum BiOwner : byte
{
    人物 = 0,
    武将 = 1
}
