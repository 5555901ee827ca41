/*
 * Lets the player pick a target for the 物理攻击 instruction, then sends that instruction to the
 * chosen seat as a Common action.
 */
using System.Linq;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using UnityEngine;

public class BI_物理攻击 : BattleInstruction
{
    public override void OnInit()
    {
        ShowSelectTarget("选择人物攻击目标", "物理攻击", "对敌人造成物理伤害");
    }

    public override void OnClickTarget(CombatSeat seat)
    {
        var obj = MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.SkillName == "物理攻击");
        // Sends nothing when the meta table has no entry with this skill name.
        if (obj != null)
            SendAction("物理攻击", seat, BattleInstructionType.Common, 0, 0, ObjectId.Empty);
    }
}
