namespace Components.Battle.Scripts
{
    /// <summary>
    /// Side of the screen a battle seat is on, seen from the hero.
    /// </summary>
    public enum BattleScreenCamp : byte
    {
        友方 = 0,
        敌方 = 1
    }
}
