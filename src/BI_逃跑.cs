/*
 * Sends the 逃跑 instruction as an Escape action with no target as soon as it is initialised; seat
 * clicks are ignored.
 */
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;

public class BI_逃跑 : BattleInstruction
{
    public override void OnInit()
    {
        SendAction("逃跑",null, BattleInstructionType.Escape,0,0, ObjectId.Empty);
    }

    public override void OnClickTarget(CombatSeat seat)
    {
    }
}
