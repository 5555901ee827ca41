/*
 * Turns an incoming fight-channel network event into a local battle message. The event code is
 * read from network data member 0. Invoke logs the code and then calls the Trigger of the one
 * message type that matches it, passing the inherited Parameters along unchanged. A code that
 * matches none of the six cases is logged and then ignored.
 */
using Hope.Common.Code;
using UnityEngine;
using Hope.Common.Protocol;

namespace Components.Events
{
    public class FightChanelEvent:EventComponent
    {
        [NetworkDataMember(Code = 0)]
        public FightEventCode Code { get; set; }

        /// <summary>
        /// Each branch hands Parameters to its own static Trigger. The branches are exclusive, so
        /// exactly one message fires for a recognised code.
        /// </summary>
        public override void Invoke()
        {
            Debug.LogFormat("FightEventCode is " + Code);
            if (Code == FightEventCode.BattleStart)
            {
                BattleStartMessage.Trigger(Parameters);
            }
            else if (Code == FightEventCode.BattleEnd)
            {
                BattleEndMessage.Trigger(Parameters);
            }
            else if (Code == FightEventCode.BattleRoundStage)
            {
                BattleRoundStageEvent.Trigger(Parameters);
            }
            else if (Code == FightEventCode.BattleInputStage)
            {
                BattleInputStageEvent.Trigger(Parameters);
            }
            else if (Code == FightEventCode.BattleUnits)
            {
                BattleUnitsEvent.Trigger(Parameters);
            }
            else if (Code == FightEventCode.BattleVideo)
            {
                BattleVideoEvent.Trigger(Parameters);
            }
        }
    }
}
