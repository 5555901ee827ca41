/*
 * Shows the detail of one battle report: a summary plus the attacker's and defender's figures. The
 * detail event carries the summary at key 1 and the two sides at keys 2 and 3. Each is
 * deserialized and copied into view models that are created once and updated in place, so bound UI
 * keeps referring to the same objects. The view is shown only after all three are filled. Like the
 * list view, it disables map dragging while shown and hides on an outside-city event whose Flag is
 * true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Peppermint;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_SLG_战报详情 : BaseViewModel<视图_SLG_战报详情>
{
    /// <summary>
    /// Bindable copy of one side's battle figures; its properties raise change notifications
    /// through SetProperty.
    /// </summary>
    public class SLGBattleLogViewModel : BindableObject
    {
        /// <summary>
        /// A plain field, so unlike the other members, setting it raises no change notification.
        /// </summary>
        public ObjectId OwnerId;
        private int _playerAmount;

        private int _animalAmount;
        
        private int _soldierTotalAmount;
        
        private int _soldierEliminateAmount;

        private int _soldierLoseAmount;

        private int _soldierHurtAmount;

        private int _soldierAliveAmount;

        private int _getGrain;

        private int _getWood;
        
        private LandVector _lv;
        
        private string _ownerName;

        private string _factionShortName;

        /// <summary>
        /// Assigns OwnerId and all twelve properties, so a reused instance keeps nothing from an
        /// earlier report.
        /// </summary>
        public void Setup(SLGBattleLogItemInfo info)
        {
            OwnerId = info.OwnerId;
            PlayerAmount = info.PlayerAmount;
            AnimalAmount = info.AnimalAmount;
            SoldierTotalAmount = info.SoldierTotalAmount;
            SoldierEliminateAmount = info.SoldierEliminateAmount;
            SoldierLoseAmount = info.SoldierLoseAmount;
            SoldierHurtAmount = info.SoldierHurtAmount;
            SoldierAliveAmount = info.SoldierAliveAmount;
            GetGrain = info.GetGrain;
            GetWood = info.GetWood;
            Lv = info.LandVector;
            OwnerName = info.OwnerName;
            FactionShortName = info.FactionShortName;
        }

        public int PlayerAmount
        {
            get => _playerAmount; set => this.SetProperty(ref _playerAmount, value);
        }

        public int AnimalAmount
        {
            get => _animalAmount; set => this.SetProperty(ref _animalAmount, value);
        }

        public int SoldierTotalAmount
        {
            get => _soldierTotalAmount; set => this.SetProperty(ref _soldierTotalAmount, value);
        }

        public int SoldierEliminateAmount
        {
            get => _soldierEliminateAmount; set => this.SetProperty(ref _soldierEliminateAmount, value);
        }

        public int SoldierLoseAmount
        {
            get => _soldierLoseAmount; set => this.SetProperty(ref _soldierLoseAmount, value);
        }

        public int SoldierHurtAmount
        {
            get => _soldierHurtAmount; set => this.SetProperty(ref _soldierHurtAmount, value);
        }

        public int SoldierAliveAmount
        {
            get => _soldierAliveAmount; set => this.SetProperty(ref _soldierAliveAmount, value);
        }

        public int GetGrain
        {
            get => _getGrain; set => this.SetProperty(ref _getGrain, value);
        }

        public int GetWood
        {
            get => _getWood; set => this.SetProperty(ref _getWood, value);
        }

        public LandVector Lv
        {
            get => _lv; set => this.SetProperty(ref _lv, value);
        }

        public string OwnerName
        {
            get => _ownerName; set => this.SetProperty(ref _ownerName, value);
        }

        public string FactionShortName
        {
            get => _factionShortName; set => this.SetProperty(ref _factionShortName, value);
        }
    }

    public SLGBattleLogViewModel AttackerVm { get; set; } = new SLGBattleLogViewModel();
    
    public SLGBattleLogViewModel DefenderVm { get; set; } = new SLGBattleLogViewModel();
    
    /// <summary>
    /// Reuses the list view's row type. Only Title, Lv, CreatedAt and Win are set here, and
    /// Content, Id and ClickCommand are not.
    /// </summary>
    public 视图_SLG_战报列表.SLGBriefLogViewModel BriefVm { get; set; } = new 视图_SLG_战报列表.SLGBriefLogViewModel();


    private FormationAction _formationAction;

    public FormationAction FormationAction
    {
        get => _formationAction;
        set => this.SetProperty(ref _formationAction, value);
    }

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_战报_详情, OnSLG_战报_详情);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_战报_详情, OnSLG_战报_详情);
    }

    private void OnSLG_战报_详情(EventData response)
    {
        Debug.LogFormat("收到了战报详情");
        // Keys 1 to 3 each hold one dictionary: the summary, then the attacker, then the defender.
        GameUtils.TryReadDic(response.Parameters, 1, out Dictionary<byte, object> dic1);
        GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> dic2);
        GameUtils.TryReadDic(response.Parameters, 3, out Dictionary<byte, object> dic3);
        
        GameUtils.TryReadDic(response.Parameters, 4, out IList friList);
        GameUtils.TryReadDic(response.Parameters, 5, out IList heroList);
        
        
        // 简报
        var info = new SLGFormationLogInfo();
        NetworkDataContract<SLGFormationLogInfo>.Deserialize(dic1, info);
        // 进攻方
        var attacker = new SLGBattleLogItemInfo();
        // 防守方
        var defender = new SLGBattleLogItemInfo();
        
        // Both sides share one contract type, so only the order of keys 2 and 3 decides which side
        // is the attacker.
        NetworkDataContract<SLGBattleLogItemInfo>.Deserialize(dic2, attacker);
        NetworkDataContract<SLGBattleLogItemInfo>.Deserialize(dic3, defender);
        
        AttackerVm.Setup(attacker);
        DefenderVm.Setup(defender);
        
        BriefVm.Title = info.Title;
        BriefVm.Lv = info.LandVector;
        BriefVm.CreatedAt = info.CreatedAt;
        BriefVm.Win = info.Win;
        
        // Shown last, after the summary and both sides hold the new report.
        View.Show();
    }

    private void OnSLG_城外信息(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Flag, out bool isClose);
        if (isClose)
        {
            View.Hide();
        }
    }


    protected override void OnStart()
    {
        // Starts at 进攻; ClickPageTab can change it.
        FormationAction = FormationAction.进攻;
    }

    protected override void OnShowStart()
    {
        视图_攻城战_SLG.EnableDrag = false;
        // Sends the same report-list request that the list view sends, using this view's
        // FormationAction.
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
    /// Same parsing and fallback as the list view's ClickPageTab: an unknown name becomes 进攻, and a
    /// request is sent every time.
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
