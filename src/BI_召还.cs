/*
 * Battle instruction that, on init, immediately sends a "召还" action of type Squash with an empty
 * id, provided a matching instruction record exists. Target clicks are ignored.
 */
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;

public class BI_召还 : BattleInstruction
{
    public override void OnInit()
    {
        BattleInstructionObject spell =
            MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.SkillName == "召还");
        if (spell != null)
        {
            SendAction("召还", null, BattleInstructionType.Squash, 0, 0, ObjectId.Empty);
        }
    }

    public override void OnClickTarget(CombatSeat seat)
    {
        return;
    }
}
