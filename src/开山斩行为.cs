/*
 * Attaches the 开山斩 weapon effect to the caster. After the type and owner checks it starts a
 * coroutine that puts Effect22 on the model's weapon, waits 0.5 s and marks the behaviour done. An
 * exception is logged and ends the behaviour at once.
 */
using System;
using System.Collections;
using Animancer;
using Assets.Scripts.视图;
using DG.Tweening;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;

public class 开山斩行为 : BattleClientBehaviour
{
    // 释放者的引用
    private BattleItemViewModel _owner;

    public override void PreAction()
    {
        try
        {
            if (BehaviorType != BattleClientBehaviorTypeCode.开山斩行为)
            {
                Debug.LogFormat("开山斩行为行为与{0}不匹配",BehaviorType);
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

            _owner = owner;
            
            StartCoroutine(StartAnimation());
        }
        catch (Exception e)
        {
            Debug.LogFormat("{0}出错:{1}",GetType().Name , e.Message);
            SetBehaviourDone();
        }
    }


    private IEnumerator StartAnimation()
    {
        var rightWeapon = _owner.Binder.ModelBox.Model.Weapon;
        // The effect is created only when the model has a weapon and no effect is attached yet, so
        // repeated casts do not stack. 复位行为 later destroys it and clears TmpEffect.
        if (rightWeapon != null && _owner.TmpEffect == null)
        {
            _owner.TmpEffect = GameObject.Instantiate(BattleGround.Instance.Effect22);
            _owner.TmpEffect.transform.parent = rightWeapon.transform;
            _owner.TmpEffect.transform.localPosition = Vector3.zero;
            _owner.TmpEffect.transform.localRotation = Quaternion.identity;
            _owner.TmpEffect.GetComponent<PSMeshRendererUpdater>().UpdateMeshEffect(rightWeapon);
        }

        yield return new WaitForSeconds(0.5f);
            
        SetBehaviourDone();
    }
}
