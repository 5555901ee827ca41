/*
 * Battle instruction whose init only shows a bubble message and whose target clicks do nothing.
 */
using Hope.Common.Code;

public class BI_保护 : BattleInstruction
{
    public override void OnInit()
    {
        视图_冒泡消息.ShowMessage("保护功能还在开发中");
    }

    public override void OnClickTarget(CombatSeat seat)
    {
        return;
    }
}
