namespace Hope.Common.Model
{
    /// <summary>
    /// Kind of command a player gives in battle (sent with OperationEventCode.BattleCombatCommand).
    /// </summary>
    public enum BattleInstructionType : byte
    {
        Props = 0,
        Call = 1,
        Defense = 2,
        Squash = 3,
        HurtHp = 4,
        Escape = 5,
        Common = 6,
        Normal = Common,
        技能 = HurtHp,
        物理 = Common
    }
}
