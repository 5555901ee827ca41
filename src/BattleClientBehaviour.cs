/*
 * Abstract base for client-side battle behaviours. Each one handles a single byte-keyed action
 * record from the server and also acts as a coroutine wait handle. Setup stores the record, reads
 * its action type and, if a duration is present, schedules completion. Start independently
 * schedules a ten-second completion, and whichever runs first finishes the behaviour. Completion
 * sets the done flag and destroys the component. UpdateUnit applies the record's hp, mp, message,
 * buff and show-type values to the acting unit's view model once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Model;
using Hope.Common.Code;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Animancer;
using MongoDB.Bson;
using Behaviour = UnityEngine.Behaviour;

public abstract class BattleClientBehaviour : MonoBehaviour, IEnumerator
{
    protected Dictionary<byte, object> Dic;
    protected BattleClientBehaviorTypeCode BehaviorType;
    private bool isPreActionDone;
    private bool _unitUpdated;

    public abstract void PreAction();

    private void Awake()
    {
    }

    private void Start()
    {
        SetPreActionDone(10);
    }



    #region tools

    /// <summary>
    /// The stored value is cast directly to T. A key that is present but holds another type throws
    /// InvalidCastException instead of returning false.
    /// </summary>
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

    #region [设置样板]

    public virtual void Setup(Dictionary<byte, object> dic)
    {
        Dic = dic;

        if (Dic.TryGetValue((byte) BattleParameterCode.ActionType, out var success3))
            BehaviorType = (BattleClientBehaviorTypeCode) (byte) success3;

        // Duration is stored in tenths of a second, so a byte value of 15 completes after 1.5
        // seconds.
        if (TryGetDuration(out var success4)) SetPreActionDone(success4);
    }

    /// <summary>
    /// A positive delay completes later through a coroutine; zero or less completes at once.
    /// Destroying the component also stops its remaining coroutines.
    /// </summary>
    private void SetPreActionDone(float second = 0)
    {
        if (second > 0)
        {
            StartCoroutine(DealyAction(second, () =>
            {
                isPreActionDone = true;
                Destroy(this);
            }));
            return;
        }

        isPreActionDone = true;
        Destroy(this);
    }

    /// <summary>
    /// A Delay entry in the record overrides the seconds passed in.
    /// </summary>
    protected void SetBehaviourDone(float s)
    {
        if (TryGetDelay(out var success))
        {
            SetPreActionDone(success);
            return;
        }

        SetPreActionDone(s);
    }

    protected void SetBehaviourDone()
    {
        if (TryGetDelay(out var success))
        {
            SetPreActionDone(success);
            return;
        }

        SetPreActionDone();
    }

    #endregion

    #region [通过解码器同步服务端行为结果数据]

    public void UpdateUnit()
    {
        // Prevents the same record from being applied twice, which would repeat the hp change
        // popups.
        if (_unitUpdated)
            return;
        _unitUpdated = true;
        // A record without a valid, known actor applies nothing but still counts as updated.
        if (!TryGetOwner(out var viewModel))
            return;

        if (GameUtils.TryReadDic<BattleShowTypeCode>(Dic, (byte) BattleParameterCode.ShowType, out var showType))
            if (showType != BattleShowTypeCode.Round && showType != BattleShowTypeCode.Result)
                viewModel.SayBodyMessage($"{showType}", Color.yellow);

        if (TryParse(Dic, BattleParameterCode.Hp, out int remainHp))
        {
            // Example: a unit at 50 hp with remainHp 80 shows "+30" in green on the body; with
            // remainHp 20 it shows "-30" in red on the header.
            var delta = remainHp - viewModel.Hp;
            var Hp = viewModel.Hp;
            var remain = remainHp;
            if (delta != 0)
            {
                viewModel.Hp = remainHp;
                if (delta > 0)
                    viewModel.SayBodyMessage($"+{delta}", Color.green);
                else
                    viewModel.SayHeaderMessage($"{delta}", Color.red);
            }

            // A unit that was at 0 hp or below and now has more than 0 hp is switched back to its
            // idle state.
            if (Hp <= 0 && remain > 0)
                viewModel.SwitchIdle();
        }

        if (TryParse(Dic, BattleParameterCode.Mp, out int remainMp))
            viewModel.Mp = remainMp;

        if (TryParse(Dic, BattleParameterCode.ActionMessage, out string message))
            viewModel.SayUserMessage(message, Color.white);
        if (TryParse(Dic, BattleParameterCode.BuffInfo, out Dictionary<byte, byte> buffInfo))
            viewModel.Buffs = buffInfo;
    }

    #endregion

    #region tools

    protected IEnumerator DealyAction(float second, Action action)
    {
        yield return new WaitForSeconds(second);
        action?.Invoke();
    }

    protected bool TryGetOwner(out BattleItemViewModel bu)
    {
        bu = null;
        if (!Dic.TryGetValue((byte) BattleParameterCode.ActorId, out var success))
            return false;
        // Casts to BattleUnitId, so the ActorId entry must hold that type.
        var id = (BattleUnitId) success;
        if (!id.IsValid())
            return false;
        bu = BattleManager.Instance.BattleItemViewModelList
            .FirstOrDefault(p => p.BattleUnitId == id);
        if (bu == null)
            return false;
        return true;
    }

    protected bool TryGetTarget(out BattleItemViewModel bu)
    {
        bu = null;
        if (!Dic.TryGetValue((byte) BattleParameterCode.TargetId, out var success))
            return false;
        var id = (BattleUnitId) success;
        if (!id.IsValid())
            return false;
        bu = BattleManager.Instance.BattleItemViewModelList
            .FirstOrDefault(p => p.BattleUnitId == id);
        if (bu == null)
            return false;
        return true;
    }

    bool TryGetDelay(out float delay)
    {
        delay = 0;
        if (!Dic.TryGetValue((byte) BattleParameterCode.Delay, out var success))
            return false;
        // Delay is in tenths of a second, so a byte value of 5 gives 0.5 seconds.
        delay = ((byte) success) / 10f;
        return true;
    }

    bool TryGetDuration(out float s)
    {
        s = 0;
        if (!Dic.TryGetValue((byte) BattleParameterCode.Duration, out var success)) return false;
        s = ((byte) success) / 10f;
        return true;
    }

    protected bool TryGetEffectId(out byte id)
    {
        id = 0;
        if (!Dic.TryGetValue((byte) BattleParameterCode.EffectId, out var success)) return false;
        id = (byte) success;
        return true;
    }

    protected bool TryGetAoeCamp(out BattleCamp camp)
    {
        camp = default;
        if (!Dic.TryGetValue((byte) BattleParameterCode.AoeCamp, out var success)) return false;
        camp = (BattleCamp) (byte) success;
        return true;
    }

    #endregion

    #region CoroutineCommand

    public object Current => null;


    public bool MoveNext()
    {
        // Returning true keeps a yielding coroutine waiting until completion has been flagged.
        return !isPreActionDone;
    }

    public void Reset()
    {
    }

    #endregion
}
