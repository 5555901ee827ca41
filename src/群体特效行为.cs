/*
 * Plays an area spell effect. It checks for an effect id and an AOE camp, then picks the screen
 * side from the first unit of that camp. It loads the 龙啸九天 prefab there and completes when the
 * spell triggers. A missing id or camp ends the behaviour with an error log.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using BehaviorType = Hope.Common.Code.BattleClientBehaviorTypeCode;
using Debug = UnityEngine.Debug;

public class 群体特效行为: BattleClientBehaviour
{
    public override void PreAction()
    {
        if (!TryGetEffectId(out var effectId))
        {
            Debug.LogErrorFormat("not found skill id");
            SetBehaviourDone();
            return;
        }

        if (!TryGetAoeCamp(out var camp))
        {
            Debug.LogErrorFormat("not found camp");
            SetBehaviourDone();
            return;
        }
        
        // Any unit of the camp serves, since only its seat's screen side is read. A camp shown on
        // the friendly side sends the effect to RightCenterPosition; any other camp sends it to
        // LeftCenterPosition.
        var expectTarget = BattleManager.Instance.BattleItemViewModelList.FirstOrDefault(p => p.BattleUnitId.Camp == camp);
        var pos = Vector3.zero;
        if (expectTarget.Seat.ScreenCamp == BattleScreenCamp.友方)
        {
            pos = BattlePosition.Instance.RightCenterPosition;
        }
        else
        {
            pos = BattlePosition.Instance.LeftCenterPosition;
        }
        // z 30 is the camera distance ScreenToWorldPoint uses for this screen point.
        pos.z = 30;
        
        StartCoroutine(LoadEffect("龙啸九天", pos));
    }
    
    /// <summary>
    /// Completion depends on the spell's trigger; a failed load marks the behaviour done at once.
    /// </summary>
    private IEnumerator LoadEffect(string addressname,Vector3 targetPosition)
    {
        var screenPoint = targetPosition;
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
}
