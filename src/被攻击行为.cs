/*
 * Plays a hit reaction on the owner. A unit with positive Hp plays its damage clip, and a unit at
 * zero or less switches to its death clip. Either way the behaviour is marked done when that clip
 * ends. Type or owner failures and exceptions end it at once.
 */
using System;
using Animancer;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using UnityEngine;
using Debug = UnityEngine.Debug;
using BehaviorType = Hope.Common.Code.BattleClientBehaviorTypeCode;

public class 被攻击行为 : BattleClientBehaviour
{
    public override void PreAction()
    {
        try
        {
            if (BehaviorType != BehaviorType.被攻击行为)
            {
                UnityEngine.Debug.LogFormat("被攻击行为 与 {0} 不匹配",BehaviorType);
                SetBehaviourDone();
                return;
            }
            
            if (!TryGetOwner(out var owner))
            {
                Debug.LogFormat("未找到owner");
                SetBehaviourDone();
                return;
            }
            UpdateUnit();

            // Hp is read after UpdateUnit, so the choice uses whatever value that call leaves.
            if (owner.Hp > 0)
            {
                var payLoad = owner.Model.PlayDamage(owner.Hp <= 0);
                payLoad.Events.OnEnd += SetBehaviourDone;
            }
            else
            {
                var pl = owner.Model.SwitchDie();
                pl.Events.OnEnd += SetBehaviourDone;
            }

        }
        catch (Exception e)
        {
            Debug.LogFormat("{0}出错:{1}",GetType().Name , e.Message);
            SetBehaviourDone();
        }
    }
}
