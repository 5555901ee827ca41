/// <summary>
/// The tabs of the hero item bag (视图_武将背包); a tab's button passes its name.
/// </summary>
public enum AnimalInventoryPageTab : byte
{
    武 = 0
}
