/*
 * Shows the detail panel for one building. A detail event finds the static table row matching the
 * building's id and level, fills the bound properties from it and shows the view. An update event
 * refreshes only the status, remaining seconds and level. A coroutine started in OnStart calls
 * Tick once a second to count RemainSecond down and reformat RemainTimeSpan. The action methods
 * send the id from the row found by the last detail event.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using Peppermint;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_SLG_建筑物详情 : BaseViewModel<视图_SLG_建筑物详情>
{
    /// <summary>
    /// The two listeners exist only while the component is enabled, and OnDisable removes the same
    /// pair of handlers.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_建筑物详情, OnSLG_建筑物详情);
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_建筑物更新, OnSLG_建筑物更新);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_建筑物详情, OnSLG_建筑物详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_建筑物更新, OnSLG_建筑物更新);
    }

    /// <summary>
    /// Set only by the detail handler and read by every action method. Those methods throw
    /// NullReferenceException if no matching detail event has arrived yet.
    /// </summary>
    private SLGBuildingObject _meta;

    /// <summary>
    /// A plain field with no change notification; the text the UI reads is RemainTimeSpan, which
    /// Tick derives from it.
    /// </summary>
    public int RemainSecond;

    /// <summary>
    /// Leaves _meta and the text properties alone, so BuildingName, NextLevel and the rest keep the
    /// values from the last detail event. The immediate Tick takes one second off the received
    /// total, so 60 becomes 59 at once.
    /// </summary>
    private void OnSLG_建筑物更新(EventData response)
    {
        var result = new BuildingInfo();
        NetworkDataContract<BuildingInfo>.Deserialize(response.Parameters, result);

        WorkingStatus = result.WorkingStatus;
        RemainSecond = result.UpgradeTotalSecond;
        Level        = result.Level;
        Tick();
    }

    private void OnSLG_建筑物详情(EventData response)
    {
        var buildingInfo = new BuildingInfo();
        NetworkDataContract<BuildingInfo>.Deserialize(response.Parameters, buildingInfo);

        
        // Matches on both id and level, so each level has its own row. If none matches, the
        // handler returns before showing and every property keeps its previous value.
        _meta = MetaTable<SLGBuildingObject>.ItemList.FirstOrDefault(p => p.BuildingId == buildingInfo.BuildingId && p.Level == buildingInfo.Level);
        if (_meta == null) return;
        
        BuildingName   = _meta.Name;
        Level          = _meta.Level;
        // The sum is an int and the byte cast wraps, so a level of 255 would give 0.
        NextLevel      = (byte)(_meta.Level + 1);
        Sprite         = _meta.Sprite;
        BuildingContent = _meta.Desc;
        BuildingGain    = _meta.GainDesc;
        WorkingStatus  = buildingInfo.WorkingStatus;
        MakeButtonName = _meta.MakePropButtonName;
        RemainSecond   = buildingInfo.UpgradeTotalSecond;
        Debug.LogFormat($"WorkingStatus is {buildingInfo.UpgradeTotalSecond}");
        
        // Formats RemainTimeSpan at once instead of waiting up to a second for the coroutine.
        Tick();
        View.Show();
    }

    private bool _hasWork;

    public bool HasWork
    {
        get => _hasWork;
        set => this.SetProperty(ref _hasWork, value);
    }

    private bool _hasAward;

    public bool HasAward
    {
        get => _hasAward;
        set => this.SetProperty(ref _hasAward, value);
    }

    private bool _isFree;

    public bool IsFree
    {
        get => _isFree;
        set => this.SetProperty(ref _isFree, value);
    }

    private string _remainTimeSpan;

    public string RemainTimeSpan
    {
        get => _remainTimeSpan;
        set => this.SetProperty(ref _remainTimeSpan, value);
    }

    private ICommand _clickCommand;

    public ICommand ClickCommand
    {
        get => _clickCommand;
        set => this.SetProperty(ref _clickCommand, value);
    }

    private string _workingContent;

    public string WorkingContent
    {
        get => _workingContent;
        set => this.SetProperty(ref _workingContent, value);
    }

    private SLGWorkingStatus _workingStatus;

    public SLGWorkingStatus WorkingStatus
    {
        get => _workingStatus;
        set => this.SetProperty(ref _workingStatus, value);
    }

    private string _sprite;

    public string Sprite
    {
        get => _sprite;
        set => this.SetProperty(ref _sprite, value);
    }

    private byte _nextLevel;

    public byte NextLevel
    {
        get => _nextLevel;
        set => this.SetProperty(ref _nextLevel, value);
    }

    private byte _level;

    public byte Level
    {
        get => _level;
        set => this.SetProperty(ref _level, value);
    }

    private string _buildingName;

    public string BuildingName
    {
        get => _buildingName;
        set => this.SetProperty(ref _buildingName, value);
    }

    private string _buildingContent;

    public string BuildingContent
    {
        get => _buildingContent;
        set => this.SetProperty(ref _buildingContent, value);
    }

    private string _buildingGain;

    public string BuildingGain
    {
        get => _buildingGain;
        set => this.SetProperty(ref _buildingGain, value);
    }


    private string _makeButtonName;

    public string MakeButtonName
    {
        get => _makeButtonName;
        set => this.SetProperty(ref _makeButtonName, value);
    }

    protected override void OnStart()
    {
        // Runs in the FixedUpdate segment. CountDown's loop has no exit, so this one coroutine
        // keeps calling Tick once a second.
        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
    }

    protected override void OnShowStart()
    {
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
    }

    protected override void OnHideFinished()
    {
    }


    private IEnumerator<float> CountDown()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1f);
            Tick();
        }
    }

    public void 升级建筑物()
    {
        // Hides after sending, while the two speed-up requests leave the panel open.
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG建筑物升级, _meta.BuildingId);
        View.Hide();
    }

    public void 加速完成()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG建筑物加速完成, _meta.BuildingId);
    }

    public void 加速1小时()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG建筑物加速1小时, _meta.BuildingId);
    }

    public void 开始生产()
    {
        // 开始生产
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG建筑物开始生产, _meta.BuildingId);
        View.Hide();
    }

    public void 领取产出物品()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG建筑物领取物品, _meta.BuildingId);
        View.Hide();
    }


    /// <summary>
    /// Counts down only while positive: 2 becomes 1, then 0, then nothing changes. At 0,
    /// RemainTimeSpan keeps the last text it was given.
    /// </summary>
    public void Tick()
    {
        if (RemainSecond > 0)
        {
            RemainSecond--;
            RemainTimeSpan = GameUtils.SecondFormat(RemainSecond);
        }
    }
}
