/*
 * Runs a melee attack. After checking type, owner and target, the attacker dashes beside a target
 * that is far enough away and plays its attack clip. The behaviour is marked done at the clip's
 * hit point rather than at its end. The attacker stays beside the target; 复位行为 is the behaviour
 * here that tweens a unit home. Any failure or exception ends the behaviour at once.
 */
using System;
using Animancer;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using DG.Tweening;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class 近战攻击行为 : BattleClientBehaviour
{
    // 释放者的引用
    private BattleItemViewModel _owner;
    
    private BattleItemViewModel _target;

    /// <summary>
    /// The tween is kept so OnDestroy can kill an unfinished dash; killing it stops its completion
    /// from starting an attack on a destroyed behaviour.
    /// </summary>
    private Tween dot;
    public override void PreAction()
    {
        try
        {
            if (BehaviorType != BattleClientBehaviorTypeCode.近战攻击行为)
            {
                Debug.LogFormat("近战攻击行为与{0}不匹配",BehaviorType);
                SetBehaviourDone();
                return;
            }
            
            if (!TryGetOwner(out var owner))
            {
                Debug.LogFormat("未找到owner");
                SetBehaviourDone();
                return;
            }

            _owner = owner;

            if (!TryGetTarget(out var target))
            {
                Debug.LogFormat("目标丢失了");
                SetBehaviourDone();
                return;
            }

            _target = target;

            // A gap of 0.2 or more on x triggers the dash, and the stop point is 0.2 short on the
            // attacker's side. For example, attacker x 3 and target x -1 give stop x -0.8, a
            // 3.8-unit move taking about 0.25 s.
            if (Mathf.Abs(_owner.Binder.transform.localPosition.x - _target.Binder.transform.localPosition.x) >= 0.2)
            {
                var expe = _target.Binder.transform.localPosition;
                if(_owner.Binder.transform.localPosition.x > expe.x)
                {
                    expe.x += 0.2f;
                }
                else
                {
                    expe.x -= 0.2f;
                }
                
                var from = _owner.Binder.transform.localPosition;
                var distance = Mathf.Abs(from.x - expe.x);
                var time = GetMoveSecond(_owner.Binder.transform.localPosition, expe);
                dot = _owner.Binder.transform.DOLocalMove(expe, time);
                dot.onComplete += () =>
                {
                    var state = _owner.Model.PlayAttack();
                    HandlerPreAction(state);
                };
            }
            else
            {
                var state = _owner.Model.PlayAttack();
                HandlerPreAction(state);
            }
        }
        catch (Exception e)
        {
            Debug.LogFormat("{0}出错:{1}",GetType().Name , e.Message);
            SetBehaviourDone();
        }
    }

    private void OnDestroy()
    {
        dot?.Kill();
    }
    
    protected void HandlerPreAction(AnimancerState state)
    {
        // The first event time, read before the list is cleared, is the hit point. With no events
        // it falls back to half the clip.
        float time = 0.5f;
        if (state.Events.Count > 0)
        {
            time = state.Events[0].normalizedTime;
        }
        state.Events.RemoveAll();
        state.Events.Add(new AnimancerEvent(time, () =>
        {
            SetBehaviourDone();
        }));
        state.Events.OnEnd += () =>
        {

        };
    }

    /// <summary>
    /// 获取理想时间
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <returns></returns>
    private float GetMoveSecond(Vector3 from,Vector3 to)
    {
        // For example, 1.5 units gives 0.1 s, raised to 0.2, and 9 units gives 0.6 s, capped at
        // 0.5.
        var speed = 15;
        var distance = Mathf.Abs(from.x - to.x);
        var second = distance / speed;
        if (second < 0.2)
        {
            second = 0.2f;
        }
        else if (second > 0.5)
        {
            second = 0.5f;
        }
        return second;
    }
}
