/*
 * Runs a ranged attack in place. After the type, owner and target checks, the owner plays its
 * attack clip and the behaviour is marked done at the clip's hit point. The target is only checked
 * for presence; it is not moved to or acted on here.
 */
using System;
using Animancer;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class 远程攻击行为 : BattleClientBehaviour
{
    public override void PreAction()
    {
        try
        {
            if (BehaviorType != BattleClientBehaviorTypeCode.远程攻击行为)
            {
                Debug.LogFormat("远程攻击行为 与 {0} 不匹配" ,BehaviorType);
                SetBehaviourDone();
                return;
            }

            if (!TryGetOwner(out var owner))
            {
                Debug.LogFormat("未找到owner");
                SetBehaviourDone();
                return;
            }
            
            if (!TryGetTarget(out var target))
            {
                Debug.LogFormat("目标丢失了");
                SetBehaviourDone();
                return;
            }
            
            var state = owner.Model.PlayAttack();
            HandlerPreAction(state);
        }
        catch (Exception e)
        {
            Debug.LogFormat("{0}出错:{1}",GetType().Name , e.Message);
            SetBehaviourDone();
        }
    }

    protected void HandlerPreAction(AnimancerState state)
    {
        // The hit point is the clip's first event time, saved before RemoveAll. When the clip has
        // no events, 0.5, half the clip, is used.
        float time = 0.5f;
        if (state.Events.Count > 0)
        {
            time = state.Events[0].normalizedTime;
        }
        state.Events.RemoveAll();
        state.Events.Add(new AnimancerEvent(time, SetBehaviourDone));
        state.Events.OnEnd += () =>
        {

        };
    }
}
