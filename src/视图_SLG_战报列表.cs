/*
 * Keeps three report lists, one for each FormationAction value 进攻, 采集 and 侦查. Showing the panel or
 * switching a tab requests the list for the current action. The reply carries the action at key 1
 * and the entries at key 2, and only the matching list is rebuilt. Each row's click sends that
 * row's Id to ask for its detail. While the panel is shown, dragging on 视图_攻城战_SLG is disabled,
 * and an outside-city event whose Flag is true hides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint;
using Peppermint.DataBinding;
using MongoDB.Bson;
using UnityEngine;

public class 视图_SLG_战报列表 : BaseViewModel<视图_SLG_战报列表>
{
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_战报_列表, OnSLG_战报_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_战报_增加, OnSLG_战报_增加);
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_战报_删除, OnSLG_战报_删除);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_战报_列表, OnSLG_战报_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_战报_增加, OnSLG_战报_增加);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_战报_删除, OnSLG_战报_删除);
    }

    private void OnSLG_战报_删除(EventData response)
    {
        Debug.LogFormat("OnSLG_战报_删除");
    }

    private void OnSLG_战报_增加(EventData response)
    {
        Debug.LogFormat("OnSLG_战报_增加");
    }

    private void OnSLG_战报_列表(EventData response)
    {
        Debug.LogFormat("OnSLG_战报_列表");
        // 类型
        GameUtils.TryReadDic(response.Parameters, 1, out FormationAction formationAction);
        // 战报
        GameUtils.TryReadDic(response.Parameters, 2, out IList list);
        // Any action other than these three leaves all lists unchanged.
        if (formationAction == FormationAction.进攻)
        {
            // 战斗报告
            AddLog(战斗报告, list);
        }
        else if (formationAction == FormationAction.采集)
        {
            // 采集报告
            AddLog(采集报告, list);
        }
        else if (formationAction == FormationAction.侦查)
        {
            // 侦查报告
            AddLog(侦查报告, list);
        }
    }

    /// <summary>
    /// Clears the given list and refills it, keeping the same ObservableList instance. Each element
    /// must be a Dictionary&lt;byte, object&gt; because foreach casts it, and a null dicList
    /// throws.
    /// </summary>
    private void AddLog(ObservableList<SLGBriefLogViewModel> vmList, IList dicList)
    {
        vmList.Clear();
        foreach (Dictionary<byte, object> dic in dicList)
        {
            var info = new SLGFormationLogInfo();
            NetworkDataContract<SLGFormationLogInfo>.Deserialize(dic, info);
            var vm = new SLGBriefLogViewModel
            {
                Id      = info.Id,
                Title   = info.Title,
                Content = info.Content,
                Win     = info.Win,
                CreatedAt = info.CreatedAt,
            };
            // The lambda captures this row's vm, so each row requests the detail for its own Id.
            vm.ClickCommand = new DelegateCommand(() => OnClickDetailCommand(vm));
            vmList.Add(vm);
        }
    }

    private void OnClickDetailCommand(SLGBriefLogViewModel vm)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG战报详情, vm.Id);
    }

    /// <summary>
    /// One row of a report list, also reused by the detail view as its summary. Id is a plain field
    /// that the click handler reads to build the detail request.
    /// </summary>
    public class SLGBriefLogViewModel : BindableObject
    {
        public ObjectId Id;
        private string _title;

        public string Title
        {
            get => _title;
            set => this.SetProperty(ref _title, value);
        }

        private string _content;

        public string Content
        {
            get => _content;
            set => this.SetProperty(ref _content, value);
        }

        private FormationAction _formationAction;

        public FormationAction FormationAction
        {
            get => _formationAction;
            set => this.SetProperty(ref _formationAction, value);
        }

        private bool _win;

        public bool Win
        {
            get => _win;
            set => this.SetProperty(ref _win, value);
        }

        private LandVector _lv;

        public LandVector Lv
        {
            get => _lv;
            set => this.SetProperty(ref _lv, value);
        }


        private DateTime _createdAt;

        public DateTime CreatedAt
        {
            get => _createdAt;
            set => this.SetProperty(ref _createdAt, value);
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => this.SetProperty(ref _clickCommand, value);
        }
    }

    /// <summary>
    /// These instances are created once; AddLog clears and refills them rather than replacing them.
    /// </summary>
    public ObservableList<SLGBriefLogViewModel> 战斗报告 { get; set; } = new ObservableList<SLGBriefLogViewModel>();
    public ObservableList<SLGBriefLogViewModel> 采集报告 { get; set; } = new ObservableList<SLGBriefLogViewModel>();
    public ObservableList<SLGBriefLogViewModel> 侦查报告 { get; set; } = new ObservableList<SLGBriefLogViewModel>();

    /// <summary>
    /// The current tab. OnStart sets it to 进攻, and it is sent as a byte with each list request.
    /// </summary>
    private FormationAction _formationAction;

    public FormationAction FormationAction
    {
        get => _formationAction;
        set => this.SetProperty(ref _formationAction, value);
    }

    private void OnSLG_城外信息(EventData response)
    {
        // Hides only when the Flag parameter reads as true.
        GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Flag, out bool isClose);
        if (isClose)
        {
            View.Hide();
        }
    }

    protected override void OnStart()
    {
        FormationAction = FormationAction.进攻;
    }

    protected override void OnShowStart()
    {
        // Paired with OnHideStart, which turns dragging back on.
        视图_攻城战_SLG.EnableDrag = false;
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG战报列表, (byte)FormationAction);
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
        视图_攻城战_SLG.EnableDrag = true;
    }

    protected override void OnHideFinished()
    {
    }

    /// <summary>
    /// Enum.TryParse is case-sensitive and also accepts numeric strings; any other text falls back
    /// to 进攻. A fresh list request goes out either way, even when the tab has not changed.
    /// </summary>
    public void ClickPageTab(string tabName)
    {
        if (Enum.TryParse(tabName, out FormationAction result))
        {
            FormationAction = result;
        }
        else
        {
            FormationAction = FormationAction.进攻;
        }
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG战报列表, (byte)FormationAction);
    }
}
