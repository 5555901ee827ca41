/*
 * Plays the 天雷怒火 spell. The caster plays its attack clip, and at the clip's hit event the spell
 * prefab is loaded through Addressables at a screen-side centre chosen by the caster's camp. The
 * behaviour is marked done only when the spawned BattleSpell fires its trigger, or earlier if the
 * owner is missing, loading fails or an exception is thrown.
 */
using System;
using System.Collections;
using Animancer;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using BehaviorType = Hope.Common.Code.BattleClientBehaviorTypeCode;

public class 天雷怒火行为 : BattleClientBehaviour
{  
    // 目标位置（屏幕坐标）
    private Vector3 targetPosition;

    public override void PreAction()
    {
        try
        {
            if (!TryGetOwner(out var owner))
            {
                Debug.LogFormat("未找到owner");
                SetBehaviourDone();
                return;
            }

            UpdateUnit();

            if (owner.Seat.ScreenCamp == BattleScreenCamp.友方)
            {
                targetPosition = BattlePosition.Instance.LeftCenterPosition;
            }
            else
            {
                targetPosition = BattlePosition.Instance.RightCenterPosition;
            }
            // ScreenToWorldPoint treats z as the distance from the camera, so the effect spawns 30
            // units in front of it.
            targetPosition.z = 30;

            var state = owner.PlayAttack();
            HandlerPreAction(state);
        }
        catch (Exception e)
        {
            Debug.LogFormat("{0}出错:{1}", GetType().Name, e.Message);
            SetBehaviourDone();
        }
    }

    /// <summary>
    /// Completion comes from the spell's trigger callback; if loading fails the behaviour is
    /// marked done at once.
    /// </summary>
    private IEnumerator LoadEffect(string addressname, Vector3 targetPosition)
    {
        var screenPoint = targetPosition;
        // Camera.main must exist here. The converted point is where the prefab appears, parented
        // under the battle's CombatUnitContainer.
        var worldPoint = Camera.main.ScreenToWorldPoint(screenPoint);
        var asyncHandler =
            Addressables.InstantiateAsync($"技能特效/{addressname}.prefab", worldPoint, Quaternion.identity,
                BattleManager.Instance.CombatUnitContainer);
        yield return asyncHandler;
        if (asyncHandler.Status != AsyncOperationStatus.Succeeded)
        {
            SetBehaviourDone();
            yield break;
        }
            
        var effect = asyncHandler.Result.GetComponent<BattleSpell>();
        effect.OnTrigger(() =>
        {
            Debug.LogFormat("执行完毕");
            SetBehaviourDone();
        });
    }

    protected void HandlerPreAction(AnimancerState state)
    {
        // The clip's first event time, saved before RemoveAll, becomes the moment the effect
        // starts loading. When the clip has no events, 0.5 means halfway through.
        float time = 0.5f;
        if (state.Events.Count > 0)
        {
            time = state.Events[0].normalizedTime;
        }
        state.Events.RemoveAll();
        state.Events.Add(new AnimancerEvent(time, () =>
        {
            StartCoroutine(LoadEffect("天雷怒火", targetPosition));
        }));
        state.Events.OnEnd += () =>
        {

        };
    }

}
