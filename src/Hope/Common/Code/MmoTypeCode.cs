namespace Hope.Common.Code
{
    /// <summary>
    /// Kind of a map object (player, computer character, monster, item ...).
    /// </summary>
    public enum MmoTypeCode : byte
    {
        Player = 0,
        Npc = 1,
        怪物 = 2,
        普通 = 3,
        Skill = 4,
        Teleport = 5,
        Equip = 6,
        MmoItem = 7,
        Mirror = 8
    }
}
