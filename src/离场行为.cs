/*
 * Removes a departing unit from the battle through BattleManager after checking the behaviour type
 * and the owner. It then marks the behaviour done immediately, without waiting on any animation.
 */
using Components.Battle.Scripts;
using UnityEngine;
using BehaviorType = Hope.Common.Code.BattleClientBehaviorTypeCode;

public class 离场行为 : BattleClientBehaviour
{
    public override void PreAction()
    {
        if (BehaviorType != BehaviorType.离场行为)
        {
            Debug.LogFormat("离场行为 与 {0} 不匹配",BehaviorType);
            SetBehaviourDone();
            return;
        }
        
        if (!TryGetOwner(out var owner))
        {
            Debug.LogFormat("未找到owner");
            SetBehaviourDone();
            return;
        }

        var hp = owner.Hp;

        BattleManager.Instance.RemoveBattleUnit(owner, 2);
        SetBehaviourDone();
    }
}
