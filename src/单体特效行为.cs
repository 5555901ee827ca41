/*
 * Pre-action for a single-target effect. It checks for an effect id and an owner, and ends the
 * behaviour immediately with a log if either is missing.
 */
using Animancer;
using Assets.Scripts;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using DG.Tweening;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class 单体特效行为 : BattleClientBehaviour
{
    public override void PreAction()
    {
        if (!TryGetEffectId(out var effectId))
        {
            Debug.LogErrorFormat("not found skill id");
            SetBehaviourDone();
            return;
        }

        if (!TryGetOwner(out var owner))
        {
            Debug.LogFormat("未找到owner");
            SetBehaviourDone();
            return;
        }
    }
}
