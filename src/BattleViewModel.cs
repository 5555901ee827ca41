/*
 * Turns battle events into view navigation and player decisions. Round-stage events update Round
 * and start or stop BattleTimer, input-stage events open the command view, and a received battle
 * video returns the view to idle. When the player picks an action through SetFunctionId and then a
 * target, SendAction packs the action type, target and function id into a dictionary. It sends
 * that as a Battle_MakeDecision operation and resets to idle, which clears the input stage so
 * further target clicks are refused until the next input-stage event.
 */
using Hope.Common.Code;
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;
using Doozy.Engine;
using Doozy.Engine.Nody;
using Doozy.Engine.Nody.Models;

public class BattleViewModel : BindableMonoBehaviour
{


    /// <summary>
    /// _GraphController drives most navigation; Graph is a separate reference used only for the
    /// Hide Dock node.
    /// </summary>
    public GraphController _GraphController;

    /// <summary>
    /// Sent as the SubCode of every decision; within this class it is only assigned here.
    /// </summary>
    BattleClientBehaviorTypeCode _ActionType = BattleClientBehaviorTypeCode.物理攻击;


    /// <summary>
    /// _LastNode is the node that was active before target selection opened and is used by
    /// GoBackCommand; _FunctionId is the id passed to SetFunctionId, or null when none is set.
    /// </summary>
    Node _LastNode;
    object _FunctionId;

    public static BattleViewModel Instance;
    void Awake()
    {

        Instance = this;

        // Listeners are added in Awake and removed in OnDestroy, so they stay active while the
        // object is disabled.
        Message.AddListener<BattleInputStageEvent>(OnInputStageChanged);
        Message.AddListener<BattleVideoEvent>(OnReceiveVideo);
        Message.AddListener<BattleRoundStageEvent>(OnRoundStageChanged);
    }





    void OnDestroy()
    {
        Message.RemoveListener<BattleInputStageEvent>(OnInputStageChanged);
        Message.RemoveListener<BattleVideoEvent>(OnReceiveVideo);
        Message.RemoveListener<BattleRoundStageEvent>(OnRoundStageChanged);
    }


    public GraphController Graph;


    private short _round;
    public short Round
    {
        get => _round;
        set => SetProperty(ref _round, value);
    }



    private RoundStageTypeCode _roundStageTypeCode;
    public RoundStageTypeCode RoundStageTypeCode
    {
        get => _roundStageTypeCode;
        set => SetProperty(ref _roundStageTypeCode, value);
    }

    public InputStageTypeCode _inputStageTypeCode;
    public InputStageTypeCode InputStageTypeCode
    {
        get => _inputStageTypeCode;
        set => SetProperty(ref _inputStageTypeCode, value);
    }


    void Start()
    {
        this.GoBackCommand = new DelegateCommand(GoBackFromSelectTargetNode);

        BindingHelper.AddSource("BattleViewModel", this);
    }

    private ICommand goBackCommand;

    public ICommand GoBackCommand
    {
        get => goBackCommand;
        set => SetProperty(ref goBackCommand, value);
    }


    private string actionName;

    public string ActionName
    {
        get => actionName;
        set => SetProperty(ref actionName, value);
    }

    private string actionDesc;

    public string ActionDesc
    {
        get => actionDesc;
        set => SetProperty(ref actionDesc, value);
    }

    void OnRoundStageChanged(BattleRoundStageEvent obj)
    {
        // Only 双方输入 updates Round and starts the countdown for obj.Timer seconds; any other stage
        // stops it.
        if (obj.Stage == RoundStageTypeCode.双方输入)
        {
            this.Round = obj.Round;
            BattleTimer.Instance.StartTimer(obj.Timer);
        }
        else
        {
            BattleTimer.Instance.StopTimer();
        }

        this.RoundStageTypeCode = obj.Stage;
    }

    void OnInputStageChanged(BattleInputStageEvent obj)
    {
        Debug.LogFormat("... input stage = " + obj.Stage);
        // Any stage other than 未知 opens the 战斗指令 node, while 未知 only stops the timer; Hide Dock
        // runs through Graph in both cases.
        if (obj.Stage != InputStageTypeCode.未知)
        {
            _GraphController.GoToNodeByName("战斗指令");
        }
        else
        {
            BattleTimer.Instance.StopTimer();
        }


        InputStageTypeCode = obj.Stage;

        Graph.GoToNodeByName("Hide Dock");
    }

    IEnumerator AutoAction()
    {
        视图_冒泡消息.ShowMessage("3秒后自动物理攻击");
        yield return new WaitForSeconds(3);
        SendAction(BattleUnitId.B_B_3);
    }

    void OnReceiveVideo(BattleVideoEvent obj)
    {
        GoToIdel();
        GameEventMessage.SendEvent("Show Dock");
    }

    public void OnClickActionCommand(string actionName)
    {

        // Clicks are ignored while no input stage is open, i.e. after a decision was sent or
        // before any stage has been set.
        if (InputStageTypeCode == InputStageTypeCode.未知)
        {
            return;
        }
        视图_冒泡消息.ShowMessage("你点击了({0})", actionName);
    }

    public void OnClickTargetUnit(BattleUnitId id)
    {
        if (InputStageTypeCode == InputStageTypeCode.未知)
        {
            视图_冒泡消息.ShowMessage("禁止操作{0}", id);
            return;
        }
        SendAction(id);
    }

    /// <summary>
    /// Records the id and labels, remembers the current node and opens 选择目标. With send true the
    /// decision goes out at once with BattleUnitId.Nil, whose Target entry is added only if IsValid
    /// accepts it, and the view then returns to idle.
    /// </summary>
    public void SetFunctionId(object functionId, string n, string d, bool send = false)
    {
        this._FunctionId = functionId;
        SetActionInfo(n, d);
        ShowSelectTargetNode();

        if (send)
        {
            SendAction(BattleUnitId.Nil);
        }
    }

    void SetActionInfo(string n, string d)
    {
        this.ActionName = n;
        this.ActionDesc = d;
    }


    /// <summary>
    /// Example: after SetFunctionId(7, …) and a click on a target, the dictionary holds SubCode =
    /// 物理攻击 as a byte, Target = that unit id and FunctionId = 7. Going idle afterwards clears
    /// _FunctionId, so a later plain attack is sent without one.
    /// </summary>
    void SendAction(BattleUnitId targetId)
    {
        var data = new Dictionary<byte, object>();
        data.Add((byte)ParameterCode.SubCode, (byte)this._ActionType);
        if (targetId.IsValid())
        {
            data.Add((byte)ParameterCode.Target, targetId);
        }

        if (this._FunctionId != null)
        {
            data.Add((byte)ParameterCode.FunctionId, this._FunctionId);
        }


        Debug.LogFormat("{0} 对 {1} {2} ,functionId = {3}", InputStageTypeCode, targetId, this._ActionType, this._FunctionId);

        NetworkFactory.SendOperation(OperationCode.Battle_MakeDecision, data);
        GoToIdel();
    }

    void ShowSelectTargetNode()
    {
        // The active node is saved before leaving it so GoBackFromSelectTargetNode can return
        // there.
        this._LastNode = _GraphController.Graph.ActiveNode;
        _GraphController.GoToNodeByName("选择目标");

    }

    void GoBackFromSelectTargetNode()
    {
        _GraphController.GoToNode(_LastNode);
    }

    /// <summary>
    /// Setting the stage to 未知 makes OnClickTargetUnit reject clicks until another
    /// BattleInputStageEvent sets a stage.
    /// </summary>
    void GoToIdel()
    {
        this._GraphController.GoToNodeByName("idle");
        this.InputStageTypeCode = InputStageTypeCode.未知;

        _FunctionId = null;
    }

}
