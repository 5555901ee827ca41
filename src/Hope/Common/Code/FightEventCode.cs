/*
 * Lists the kinds of fight event as byte values 0 to 5.
 */
namespace Hope.Common.Code
{
    /// <summary>
    /// Kind of an EventCode.Fight event, at ParameterCode.FightEventCode.
    /// </summary>
    public enum FightEventCode : byte
    {
        BattleStart = 0,
        BattleEnd = 1,
        BattleRoundStageEvent = 2,
        BattleInputStageEvent = 3,
        BattleCursorEvent = 4,
        BattleVideoEvent = 5,
        /// <summary>
        /// These four are aliases: each reuses an earlier value, so either spelling compares equal
        /// and they add no new codes.
        /// </summary>
        BattleRoundStage = BattleRoundStageEvent,
        BattleInputStage = BattleInputStageEvent,
        BattleUnits = BattleCursorEvent,
        BattleVideo = BattleVideoEvent
    }
}
