/*
 * Battle screen controller. It listens for battle start, end, round-stage, input-stage and video
 * messages, mirrors their state into bindable properties, and moves its Nody graph to the node for
 * the current phase. When the player picks a target, either the pending BattleInstruction handles
 * it or a plain attack is sent. SendAction turns the seat into a BattleUnitId, sends the command
 * and returns the graph to "自动战斗", while a coroutine ticks Second down once per second during
 * command selection.
 */
using Components.Battle.Scripts;
using Doozy.Engine;
using Doozy.Engine.Nody;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class 战斗界面 : BindableMonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static 战斗界面 Instance;

    public GraphController _GraphController;

    private string _actionName;

    public string ActionName
    {
        get => _actionName;
        // SetProperty stores the value and notifies bound views, so UI bindings update whenever
        // these setters run.
        set => this.SetProperty(ref _actionName, value);
    }

    private string _actionDesc;

    public string ActionDesc
    {
        get => _actionDesc;
        set => this.SetProperty(ref _actionDesc, value);
    }

    private short _round;

    public short Round
    {
        get => _round;
        set => this.SetProperty(ref _round, value);
    }


    /// <summary>
    /// A byte, so the countdown range is 0 to 255 seconds.
    /// </summary>
    private byte _second;

    public byte Second
    {
        get => _second;
        set => this.SetProperty(ref _second, value);
    }


    private bool _readonly;

    public bool Readonly
    {
        get => _readonly;
        set => this.SetProperty(ref _readonly, value);
    }


    private bool _battleStarted;

    public bool BattleStarted
    {
        get => _battleStarted;
        set => this.SetProperty(ref _battleStarted, value);
    }

    private bool _isWaitInput;

    public bool IsWaitInput
    {
        get => _isWaitInput;
        set => SetProperty(ref _isWaitInput, value);
    }

    private object _functionId;

    private BattleUnitId _targetUnitId;


    private BattleClientBehaviorTypeCode _actionType = BattleClientBehaviorTypeCode.Combat;

    private void Awake()
    {
        Instance = this;
        // Each AddListener here has a matching RemoveListener in OnDestroy, and both lists must
        // stay in step or destroyed screens keep receiving messages.
        Message.AddListener<BattleStartMessage>(this.OnBattleStart);
        Message.AddListener<BattleEndMessage>(this.OnBattleEnd);
        Message.AddListener<BattleInputStageEvent>(this.OnInputStageChanged);
        Message.AddListener<BattleVideoEvent>(this.OnReceiveVideo);
        Message.AddListener<BattleRoundStageEvent>(this.OnRoundStageChanged);
    }

    private void OnDestroy()
    {
        Message.RemoveListener<BattleStartMessage>(this.OnBattleStart);
        Message.RemoveListener<BattleEndMessage>(this.OnBattleEnd);
        Message.RemoveListener<BattleInputStageEvent>(this.OnInputStageChanged);
        Message.RemoveListener<BattleVideoEvent>(this.OnReceiveVideo);
        Message.RemoveListener<BattleRoundStageEvent>(this.OnRoundStageChanged);
    }

    // Start is called before the first frame update
    private void Start()
    {
        // Bindings find this object under the fixed name "战斗界面".
        BindingHelper.AddSource("战斗界面", this);
    }

    public InputStageTypeCode inputStageTypeCode;


    /// <summary>
    /// The mapping is crossed: the 武将手动指令 stage opens the "人物手动指令" node and the 侍从手动指令 stage opens
    /// "武将手动指令", while other stages change no node. With auto mode on, no node changes and
    /// 视图_战斗_自动指令 is told to act instead.
    /// </summary>
    private void OnInputStageChanged(BattleInputStageEvent obj)
    {
        inputStageTypeCode = obj.Stage;

        if (!视图_战斗_自动指令.Instance.IsEnableAuto)
        {
            if (inputStageTypeCode == InputStageTypeCode.武将手动指令)
            {
                Debug.LogFormat("------- 输入状态更新 人物手动指令 " + inputStageTypeCode);
                this.GoToNode("人物手动指令");
            }
            else if (inputStageTypeCode == InputStageTypeCode.侍从手动指令)
            {
                this.GoToNode("武将手动指令");
            }
        }
        else
        {
            视图_战斗_自动指令.Instance.EnableAuto();
        }
    }

    private void OnReceiveVideo(BattleVideoEvent obj)
    {
        // A received video closes input; Readonly sessions land on "无指令" instead of "自动战斗".
        IsWaitInput = false;
        if (!this.Readonly)
        {
            this.GoToNode("自动战斗");
        }
        else
        {
            this.GoToNode("无指令");
        }
    }

    private void OnRoundStageChanged(BattleRoundStageEvent obj)
    {
        this.Round = obj.Round;
        if (obj.Stage == RoundStageTypeCode.指令选择)
        {
            this.IsWaitInput = true;
            // Stopping every coroutine on this behaviour first keeps a single countdown running.
            // For example, a Timer of 30 sets Second to 30, and it reaches 0 about 30 seconds
            // later.
            StopAllCoroutines();
            this.Second = obj.Timer;
            StartCoroutine(this.CountDown());
        }
        else
        {
            this.IsWaitInput = false;
        }
    }

    private void OnBattleStart(BattleStartMessage message)
    {
        this.BattleStarted = true;
        this.Readonly = message.Readonly;
        // A Readonly battle goes straight to the "无指令" node; otherwise the node is left to the
        // input-stage events.
        if (this.Readonly)
        {
            this.GoToNode("无指令");
        }
    }

    private void OnBattleEnd(BattleEndMessage message)
    {
        this.BattleStarted = false;
        this.IsWaitInput = false;
        // The countdown needs no explicit stop here, because it exits at its next check once
        // BattleStarted is false.
        视图_战斗_自动指令.Instance.StopAllCoroutines();
    }

    [HideInInspector] public BattleInstruction BI;

    public void SetBI(BattleInstruction bi, BiOwner biOwner)
    {
        BI = bi;
        // The owner is set before OnInit so initialisation can read it.
        BI.BiOwner = biOwner;
        BI.OnInit();
    }

    public void SetFunctionId(object fid)
    {
        _functionId = fid;
    }

    public void SetTarget(BattleUnitId id)
    {
        _targetUnitId = id;
    }

    /// <summary>
    /// Records the action with the auto-command view first, then builds the target id, sends it and
    /// clears the pending instruction.
    /// </summary>
    public void SendAction(string displayName, CombatSeat seat, BattleInstructionType instructionType, byte skillId,
        short propId, ObjectId animalId)
    {
        //开始搜集操作指令，并发送给服务端
        视图_战斗_自动指令.Instance.SaveAction(displayName, seat, instructionType, skillId, propId);

        BattleUnitId battleUnitId = BattleUnitId.Nil;
        // A null seat targets the enemy camp's back-row third unit, the camp being whichever of
        // Attacker and Defender the hero is not.
        if (seat == null)
        {
            if (Components.Battle.Scripts.BattleManager.HeroCamp == BattleCamp.Attacker)
            {
                battleUnitId.Camp = BattleCamp.Defender;
            }
            else
            {
                battleUnitId.Camp = BattleCamp.Attacker;
            }

            battleUnitId.Row = BattleRow.Back;
            battleUnitId.Order = BattleUnitOrder.Third;
        }
        else
        {
            battleUnitId.Order = seat.Order;
            battleUnitId.Row = seat.Row;
            // Friendly seats map to the hero's camp and others to the opposite one; e.g. with
            // HeroCamp Attacker, an enemy seat yields Defender.
            if (seat.ScreenCamp == BattleScreenCamp.友方)
            {
                battleUnitId.Camp = Components.Battle.Scripts.BattleManager.HeroCamp;
            }
            else
            {
                if (Components.Battle.Scripts.BattleManager.HeroCamp == BattleCamp.Attacker)
                {
                    battleUnitId.Camp = BattleCamp.Defender;
                }
                else
                {
                    battleUnitId.Camp = BattleCamp.Attacker;
                }
            }
        }


        // Payload order is instructionType, battleUnitId, skillId, propId, animalId.
        NetworkFactory.SendOperationEvent(OperationEventCode.BattleCombatCommand,
            new object[] { instructionType, battleUnitId, skillId, propId, animalId });

        // Clearing BI makes the next target click fall back to a plain attack.
        this.BI = null;
        this.GoToNode("自动战斗");
    }



    /// <summary>
    /// 显示小窗口的指令，如物品列表、人物列表
    /// </summary>
    public void ShowSelectTargetNode(string nodeName, string actionName, string actionDesc)
    {
        // The node is switched before ActionName and ActionDesc are set.
        _GraphController.GoToNodeByName(nodeName);
        this.ActionName = actionName;
        this.ActionDesc = actionDesc;
    }

    public void GoToNode(string nodeName)
    {
        if (_GraphController == null)
        {
            Debug.LogFormat("------------------- go no error {0}", this.name);
        }

        _GraphController.GoToNodeByName(nodeName);
    }

    public void OnClickTarget(CombatSeat seat)
    {
        if (视图_战斗_自动指令.Instance.IsEnableAuto)
        {
            Debug.LogFormat("自动模式下禁止点击");
            return;
        }

        // A pending instruction takes the click. Without one, a plain attack with skill 0, prop 0
        // and an empty ObjectId is sent, but only if the meta table lists a 物理攻击 entry.
        if (this.BI != null)
        {
            this.BI.OnClickTarget(seat);
        }
        else
        {
            var action = MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.SkillName == "物理攻击");
            if (action != null)
            {
                this.SendAction("物理攻击", seat, BattleInstructionType.Normal, 0, 0, ObjectId.Empty);
            }
        }
    }

    private IEnumerator CountDown()
    {
        while (this.Second > 0)
        {
            if (!this.BattleStarted)
            {
                yield break;
            }

            yield return new WaitForSeconds(1.0F);
            // Second is checked again after the wait because it may have changed meanwhile, and
            // decrementing a byte at 0 would wrap to 255.
            if (this.Second > 0)
            {
                this.Second--;
            }
        }
    }

    public void EndBattle()
    {
        // Only sends the request; local state is reset in OnBattleEnd when a BattleEndMessage
        // arrives.
        NetworkFactory.SendOperation(OperationCode.BattleEnd);
    }


    public void CancelBI()
    {
        // Drops the pending instruction without sending anything.
        BI = null;
    }

    public void 退出观战()
    {
        // Sends the ExitWatch event with no payload.
        NetworkFactory.SendOperationEvent(OperationEventCode.ExitWatch);
    }
}
