/*
 * Attaches the 横扫千军 weapon effect to the caster. Once type and owner pass, a coroutine places
 * Effect7 on the model's weapon, waits 0.5 s and then marks the behaviour done. Any exception is
 * logged and finishes the behaviour immediately.
 */
using System;
using System.Collections;
using Animancer;
using Assets.Scripts.视图;
using DG.Tweening;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;

public class 横扫千军行为 : BattleClientBehaviour
{
    // 释放者的引用
    private BattleItemViewModel _owner;

    public override void PreAction()
    {
        try
        {
            if (BehaviorType != BattleClientBehaviorTypeCode.横扫千军行为)
            {
                Debug.LogFormat("横扫千军行为行为与{0}不匹配",BehaviorType);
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
            UpdateUnit();
            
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
        // The instance is made only if a weapon exists and TmpEffect is still empty, so a second
        // cast reuses the attached effect. That reference stays until 复位行为 destroys the effect and
        // sets it to null.
        if (rightWeapon != null && _owner.TmpEffect == null)
        {
            _owner.TmpEffect = GameObject.Instantiate(BattleGround.Instance.Effect7);
            _owner.TmpEffect.transform.parent = rightWeapon.transform;
            _owner.TmpEffect.transform.localPosition = Vector3.zero;
            _owner.TmpEffect.transform.localRotation = default(Quaternion);
            _owner.TmpEffect.GetComponent<PSMeshRendererUpdater>().UpdateMeshEffect(rightWeapon);
        }

        yield return new WaitForSeconds(0.5f);
            
        SetBehaviourDone();
    }
}
