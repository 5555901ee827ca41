/*
 * Returns a unit to its original local position. After checking the behaviour type and the owner,
 * it removes any weapon effect left in TmpEffect by 开山斩行为 or 横扫千军行为. It then tweens the model home
 * and marks the behaviour done when the tween completes. Any exception is logged and also ends the
 * behaviour, so the battle sequence is not left waiting.
 */
using System;
using UnityEngine;
using DG.Tweening;
using BehaviorType = Hope.Common.Code.BattleClientBehaviorTypeCode;

public class 复位行为 :BattleClientBehaviour
{
    private float defaultDelay = 0.5f;
    
    public override void PreAction()
    {
        try
        {
            if (BehaviorType != BehaviorType.复位行为)
            {
                Debug.LogFormat("复位行为 与 {0} 不匹配",BehaviorType);
                SetBehaviourDone();
                return;
            }

            if (!TryGetOwner(out var owner))
            {
                Debug.LogFormat("未找到owner");
                SetBehaviourDone();
                return;
            }

            // Clearing the reference after Destroy lets a later 开山斩行为 or 横扫千军行为 attach a fresh
            // effect. Both of them skip creation while TmpEffect is non-null.
            if (owner.TmpEffect != null)
            {
                GameObject.Destroy(owner.TmpEffect);
                owner.TmpEffect = null;
                Debug.LogFormat("--- 成功卸载了特效 effect7");
            }

            var expe = owner.LocalOriginalPosition;

            var distance = Mathf.Abs(owner.Binder.transform.localPosition.x - expe.x);
            var time = GetMoveSecond(owner.Binder.transform.localPosition, expe);
            var dot = owner.Binder.transform.DOLocalMove(expe, time);
            dot.onComplete += () => { SetBehaviourDone(); };
        }
        catch (Exception e)
        {
            Debug.LogFormat("{0}出错:{1}", GetType().Name, e.Message);
            SetBehaviourDone();
        }
    }

    /// <summary>
    /// For example, 3 units of x distance gives 0.2 s, and 9 units gives 0.6 s, capped at 0.5.
    /// </summary>
    private float GetMoveSecond(Vector3 from, Vector3 to)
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
