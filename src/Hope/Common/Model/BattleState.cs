namespace Hope.Common.Model
{
    /// <summary>
    /// State of the battle the client is in. Sent as custom type BattleState.
    /// </summary>
    public class BattleState
    {
    }
}
