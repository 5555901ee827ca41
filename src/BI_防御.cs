/*
 * Sends the 防御 instruction as a Defense action with no target as soon as it is initialised, but
 * only if the meta table has a 防御 entry; seat clicks do nothing.
 */
using System.Linq;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;

public class BI_防御 : BattleInstruction
{
    public override void OnInit()
    {
        var metaObject = MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.SkillName == "防御");
        if (metaObject == null)
            return;
        SendAction("防御",null, BattleInstructionType.Defense,0,0, ObjectId.Empty);
    }

    public override void OnClickTarget(CombatSeat seat)
    {
    }
}
