/*
 * Brings a unit onto the field. It reads the unit id from key 1 of Dic and removes any view model
 * already holding that id. It then rebuilds the unit from a snapshot deserialized from the same
 * Dic and adds it through BattleManager. Every path, including exceptions, marks the behaviour
 * done immediately.
 */
using System;
using System.Linq;
using Components.Battle.Scripts;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using UnityEngine;
using BehaviorType = Hope.Common.Code.BattleClientBehaviorTypeCode;

public class 进场行为 : BattleClientBehaviour
{
    private float defaultDelay = 0.5f;

    public override void PreAction()
    {
        try
        {
            if (BehaviorType != BattleClientBehaviorTypeCode.进场行为)
            {
                Debug.LogFormat("进场行为 与 {0} 不匹配",BehaviorType);
                SetBehaviourDone();
                return;
            }

            // The id sits under the byte key 1 and is cast to BattleUnitId; an invalid id is
            // rejected the same way as a missing one.
            if (!Dic.TryGetValue((byte)1, out var val))
            {
                Debug.LogFormat("进场行为 未找到owner");
                SetBehaviourDone();
                return;
            }
            var id = (BattleUnitId)val;
            if (!id.IsValid())
            {
                Debug.LogFormat("进场行为 未找到owner");
                SetBehaviourDone();
                return;
            }

            var battleItemViewModel = BattleManager.Instance.BattleItemViewModelList.FirstOrDefault(p => p.BattleUnitId == id);
            // Removing the old view model first keeps a re-entering unit from being shown twice.
            if (battleItemViewModel != null)
            {
                BattleManager.Instance.RemoveBattleUnit(battleItemViewModel,0);
            }
            
            var snapshot = new BattleClientUnitSnapshot();
            NetworkDataContract<BattleClientUnitSnapshot>.Deserialize(Dic, snapshot);
            BattleManager.Instance.AddBattleUnit(snapshot);

            SetBehaviourDone();
        }
        catch (Exception e)
        {
            Debug.LogFormat("{0}出错:{1}",GetType().Name , e.Message);
            SetBehaviourDone();
        }
    }
}
