/*
 * Abstract base for a behaviour that plays one unit's action from a server record and acts as a
 * coroutine wait handle. Setup stores the unit list, the actor and target ids and the per-unit
 * snapshots, then starts Play. Play runs the subclass's PreAction and waits for it to flag
 * completion. Outside replay mode it then waits half a second more. Finally it marks the behaviour
 * done and destroys the component. Start schedules twenty-second fallbacks for both stages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public abstract class BattleSingleUnitBehaviour : MonoBehaviour, IEnumerator
{
    protected ObservableList<BattleItemViewModel> ClientUnits;
    protected BattleUnitId OwnerId;
    protected BattleUnitId TargetId;
    protected object FunctionId;
    protected BattleClientBehaviorTypeCode AttackType;
    protected bool ReadonlyVideo;
    private bool isPreActionDone;
    private bool isPostResultDone;

    /// <summary>
    /// 服务端操作后的许多数据属性呈现给最终用户之前的动作赛
    /// </summary>
    public abstract void PreAction();

    private void Awake()
    {
    }

    private void Start()
    {
        /*对应就是动作树的最大值*/
        SetPreActionDone(20f);
        SetPostResultDone(20f);
    }

    #region tools

    private bool TryParse<T>(Dictionary<byte, object> dic, BattleParameterCode key, out T target)
    {
        if (dic.TryGetValue((byte) key, out var success))
        {
            target = (T) success;
            return true;
        }

        target = default;
        return false;
    }

    #endregion

    #region ReadonlyVideo Misc

    public virtual void Setup(ObservableList<BattleItemViewModel> units
        , Dictionary<byte, object> record, bool readonlyVideo)
    {
        ClientUnits = units;
        ReadonlyVideo = readonlyVideo;
        // TryParse leaves an id at its default value when its key is absent.
        TryParse(record, BattleParameterCode.ActorId, out OwnerId);
        TryParse(record, BattleParameterCode.TargetId, out TargetId);

        foreach (var p in record)
        {
            // Keys of 100 and above each hold one unit's snapshot dictionary, stored under the
            // BattleUnitId converted from that key.
            if (p.Key >= 100)
                Snapshots.Add(BattleUnitId.FromByte(p.Key), (Dictionary<byte, object>) p.Value);
        }

        StartCoroutine(Play());
    }
    private IEnumerator Play()
    {
        Debug.LogFormat("...正在开行PreAction {0}", ReadonlyVideo);
        PreAction();
        // PreAction must eventually call SetPreActionDone; otherwise the Start fallback releases
        // this wait after twenty seconds.
        yield return new WaitUntil(PreActionChecker);
        Debug.LogFormat("...执行完毕PreAction");
        //如果不是回放模式，则需要展示动作后的数据
        if (!ReadonlyVideo)
        {
            yield return StartCoroutine(PostResult());
        }

        SetPostResultDone(0f);
    }

    private bool PreActionChecker()
    {
        return isPreActionDone;
    }

    #endregion

    #region [数据准备动作]

    /// <summary>
    /// Subclasses call this from PreAction. A positive delay sets the flag later through a
    /// coroutine.
    /// </summary>
    protected void SetPreActionDone(float second = 0)
    {
        if (second > 0)
        {
            StartCoroutine(DealyAction(second, () => { isPreActionDone = true; }));
            return;
        }

        isPreActionDone = true;
    }

    #endregion

    #region [数据同步动作]

    /// <summary>
    /// Finishing destroys the component, which also stops its other coroutines, including any
    /// fallback timers still running.
    /// </summary>
    private void SetPostResultDone(float second = 0)
    {
        if (second > 0)
        {
            StartCoroutine(DealyAction(second, () =>
            {
                isPostResultDone = true;
                Destroy(this);
            }));
            return;
        }

        isPostResultDone = true;
        Destroy(this);
    }
    protected IEnumerator DealyAction(float second, Action action)
    {
        yield return new WaitForSeconds(second);
        action?.Invoke();
    }

    #endregion

    public object Current => null;

    /// <summary>
    /// 处理服务端返回结果到客户端
    /// </summary>
    /// <returns></returns>
    public bool MoveNext()
    {
        return !isPostResultDone;
    }

    public void Reset()
    {
    }
    protected Dictionary<BattleUnitId, Dictionary<byte, object>> Snapshots = new Dictionary<BattleUnitId, Dictionary<byte, object>>();
    private IEnumerator PostResult()
    {
        foreach (var snapshot in Snapshots)
        {
        }

        // Adds a fixed half-second pause after the pre-action in non-replay mode.
        yield return new WaitForSeconds(0.5f);
    }
}
