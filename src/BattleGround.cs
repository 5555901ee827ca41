/*
 * Plays back a recorded battle sequence. Awake stores the scene instance statically. The static
 * Play stops any running playback, sets living units idle and moves every unit back to its
 * original local position, then starts StartPlay. StartPlay walks the records in order. For each
 * record it reads a behaviour code under key 0, adds the matching behaviour component to this
 * GameObject, sets it up from the record, runs PreAction, yields it, and then calls UpdateUnit.
 * After the last record it sends BattlePlayEnd to the server. Effect7 is the flame prefab
 * BattleClientUnit1 attaches for 灼烧.
 */
using System.Collections.Generic;
using Peppermint.DataBinding;
using UnityEngine;
using System.Collections;
using Assets.Scripts.视图;
using Hope.Common.Code;
using Hope.Common.Model;

public class BattleGround : MonoBehaviour
{
    public GameObject Effect7;

    public GameObject Effect21;

    public GameObject Effect22;
    
    public static BattleGround Instance;

    void Awake()
    {
        Instance = this;
    }    
    
    public static void Play(ObservableList<BattleItemViewModel> units
        , List<Dictionary<byte,object>> records
        ,bool readOnlyVideo)
    {
        // Stopping every coroutine on the instance ends an earlier playback, so two sequences
        // never step at once.
        Instance.StopAllCoroutines();

        foreach (var vm in units)
        {
            // Units with Hp of 0 or less keep their current animation, but every unit still has
            // its position reset.
            if (vm.Hp > 0)
            {
                vm.SwitchIdle();
            }
            var position = vm.LocalOriginalPosition;
            vm.LocalPosition = position;
        }
        
        Instance.StartCoroutine(Instance.StartPlay(units, records, readOnlyVideo));
    }

    IEnumerator StartPlay(ObservableList<BattleItemViewModel> units,List<Dictionary<byte,object>> records,bool readonlyVideo)
    {
        BattleUnitId procedureId = BattleUnitId.Nil;

        for(var i = 0; i<records.Count; i++)
        {
            
            var behaviour = records[i];
            

            //获得行为代码
            BattleClientBehaviorTypeCode behaviourCode = BattleClientBehaviorTypeCode.Static;
            // A record without key 0 is played as Static. The value must be a boxed byte for the
            // cast to succeed.
            if (behaviour.TryGetValue(0, out var v))
            {
                behaviourCode = (BattleClientBehaviorTypeCode)(byte)v;
            }

            BattleClientBehaviour behaviorObj = null;
            //根据行为代码判断是哪一个行为,挨个加上组件
            switch (behaviourCode)
            {
                //近战攻击行为 
                case BattleClientBehaviorTypeCode.MeleeAttack:
                    behaviorObj = gameObject.AddComponent<近战攻击行为>();
                    break;
                //静态行为
                case BattleClientBehaviorTypeCode.Static:
                    behaviorObj = gameObject.AddComponent<静态行为>();
                    break;
                //远程攻击行为 
                case BattleClientBehaviorTypeCode.RangeAttack:
                    behaviorObj = gameObject.AddComponent<远程攻击行为>();
                    break;
                //被攻击受伤行为 
                case BattleClientBehaviorTypeCode.Hurt:
                    behaviorObj = gameObject.AddComponent<被攻击行为>();
                    break;
                //离场行为 
                case BattleClientBehaviorTypeCode.Leave:
                    behaviorObj = gameObject.AddComponent<离场行为>();
                    break;
                
                //入场行为 
                case BattleClientBehaviorTypeCode.Enter:
                    behaviorObj = gameObject.AddComponent<进场行为>();
                    break;
                //复位行为 
                case BattleClientBehaviorTypeCode.Reset:
                    behaviorObj = gameObject.AddComponent<复位行为>();
                    break;
                //单体减血
                case BattleClientBehaviorTypeCode.KillOne:
                    behaviorObj = gameObject.AddComponent<单体特效行为>();
                    break;
                //群体减血效果
                case BattleClientBehaviorTypeCode.KillAll:
                    behaviorObj = gameObject.AddComponent<群体特效行为>();
                    break;
                //开山斩
                case BattleClientBehaviorTypeCode.开山斩:
                    behaviorObj = gameObject.AddComponent<开山斩行为>();
                    break;             
                                
                case BattleClientBehaviorTypeCode.横扫千军:
                    behaviorObj = gameObject.AddComponent<横扫千军行为>();
                    break;
                case BattleClientBehaviorTypeCode.天雷怒火:
                    behaviorObj = gameObject.AddComponent<天雷怒火行为>();
                    break;
                case BattleClientBehaviorTypeCode.龙啸九天:
                    behaviorObj = gameObject.AddComponent<龙啸九天行为>();
                    break;
                            
                //进视频模式
                case BattleClientBehaviorTypeCode.Video:
                    break;
                //退出视频播放
                case BattleClientBehaviorTypeCode.QuitVideoMode:
                    break;
                //持续动画 
                case BattleClientBehaviorTypeCode.Keep:
                    break;        
                // Any code not listed above falls back to the static behaviour.
                default:
                    //catch all
                    behaviorObj = gameObject.AddComponent<静态行为>();
                    break;
            }

            if (behaviorObj != null)
            {
                behaviorObj.Setup(behaviour);
                behaviorObj.PreAction();
                //行为包含动画
                yield return behaviorObj;
                //产生过行为移动的对象必须先复位
                behaviorObj.UpdateUnit();
            }
            behaviorObj = null;
        }
        //播放完毕
        NetworkFactory.SendOperation(OperationCode.BattlePlayEnd);
    }
}
