/*
 * Runs a single-unit physical attack. It finds the attacker and the target among ClientUnits and
 * moves the attacker beside a distant target. It then plays the attack clip and signals pre-action
 * completion at the clip's hit point. A missing attacker or target ends the pre-action at once, so
 * the sequence does not stall.
 */
using System;
using System.Linq;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using DG.Tweening;
using Animancer;
using UnityEngine;

public class PhysicalAttackBehaviour : BattleSingleUnitBehaviour
{
    protected BattleItemViewModel Owner;

    protected BattleItemViewModel Target;

    public override void PreAction()
    {
        Owner = ClientUnits.FirstOrDefault(p => p.BattleUnitId == OwnerId);
        if (Owner == null)
        {
            Debug.LogErrorFormat("物理攻击的攻击方丢失，致命错误，请修正。{0}",OwnerId);
            SetPreActionDone(0);
            return;
        }

        Target = ClientUnits.FirstOrDefault(p => p.BattleUnitId == TargetId);
        if (Target == null)
        {
            SetPreActionDone(0);
            return;
        }

        // Only an x gap over 1 triggers the approach. The stop point is 0.5 short of the target on
        // the attacker's side: attacker x 5 and target x 1 give stop x 1.5.
        if (Math.Abs(Owner.Binder.transform.localPosition.x - Target.Binder.transform.localPosition.x) > 1)
        {
            var expe = Target.Binder.transform.localPosition;
            if(Owner.Binder.transform.localPosition.x > expe.x)
            {
                expe.x += 0.5f;
            }
            else
            {
                expe.x -= 0.5f;
            }

            var from = Owner.Binder.transform.localPosition;
            var distance = Mathf.Abs(from.x - expe.x);
            var time = GetMoveSecond(Owner.Binder.transform.localPosition, expe);
            Owner.Binder.transform.DOLocalMove(expe, time).onComplete += () =>
            {
                var state = Owner.PlayAttack();
                HandlerPreAction(state);
            };
        }
        else
        {
            var state = Owner.PlayAttack();
            HandlerPreAction(state);
        }
    }

    protected void HandlerPreAction(AnimancerState state)
    {
        float time = 0.5f;
        // The first existing event's normalized time marks the hit. It is read before RemoveAll
        // clears the list; 0.5, halfway through the clip, is used when there are none.
        if (state.Events.Count > 0)
        {
            time = state.Events[0].normalizedTime;
        }
        state.Events.RemoveAll();
        state.Events.Add(new AnimancerEvent(time, () =>
        {
            SetPreActionDone(0);
            Target.暴击();
        }));
        state.Events.OnEnd += () =>
        {

        };
    }

    /// <summary>
    /// Time is the x distance divided by 15, clamped to 0.2–0.5 s. For example, 3.5 units gives
    /// about 0.23 s, and 1.5 units gives 0.1 s, raised to 0.2.
    /// </summary>
    private float GetMoveSecond(Vector3 from,Vector3 to)
    {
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
