/*
 * Lists factions the player can join. Showing the view requests the list, and the reply handler
 * rebuilds ViewModelList from one dictionary per faction. Each item is graded by how full the
 * faction is and gets its own click command. Clicks go to OnClickFaction, which keeps at most one
 * item selected, copies its announcement into the view-level Announcement and records it in
 * _selectedVm. 申请入帮 sends a join request for that remembered item, while 一键申请 and FactionCreate
 * act without any selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Peppermint.DataBinding;
using Object = UnityEngine.Object;
using Hope.Common.Protocol;
using Hope.Common.Model;
using Hope.Common.Code;
using MongoDB.Bson;
using ExitGames.Client.Photon;

public class 视图_帮派列表 : BaseViewModel<视图_帮派列表>
{
    /// <summary>
    /// Fullness grade set from the joined/max ratio in 帮派列表: 空闲 below 0.3, 中等 from 0.3 up to 0.8,
    /// and 爆满 at 0.8 or above.
    /// </summary>
    public enum FactionMemberAmountStatus : byte
    {
        空闲,
        中等,
        爆满,
    }
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// The single selected item, or null. 申请入帮 reads it, and it is reset whenever the list is
    /// rebuilt or the selected item is clicked again.
    /// </summary>
    ItemViewModel _selectedVm;

    string _announcement;
    public string Announcement
    {
        get { return _announcement; }
        set { SetProperty(ref _announcement, value, nameof(Announcement)); }
    }

    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// The faction id is fixed at construction because it is the value the join request sends.
        /// </summary>
        public ItemViewModel(ObjectId id)
        {
            FactionId = id;
        }
        bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value, nameof(Selected));
        }

        ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value, nameof(ClickCommand)); }
        }

        ObjectId _factionId;
        public ObjectId FactionId
        {
            get { return _factionId; }
            set { SetProperty(ref _factionId, value, nameof(FactionId)); }
        }

        string _factionName;
        public string FactionName
        {
            get { return _factionName; }
            set { SetProperty(ref _factionName, value, nameof(FactionName)); }
        }

        byte _level;
        public byte Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value, nameof(Level)); }
        }

        FactionMemberAmountStatus _amountStatus;
        public FactionMemberAmountStatus AmountStatus
        {
            get { return _amountStatus; }
            set { SetProperty(ref _amountStatus, value, nameof(AmountStatus)); }
        }


        byte _joinedAmount;
        /// <summary>
        /// 当前成员数量
        /// </summary>
        public byte JoinedAmount
        {
            get { return _joinedAmount; }
            set { SetProperty(ref _joinedAmount, value, nameof(JoinedAmount)); }
        }


        byte _maxAmount;
        /// <summary>
        /// 最大成员数量
        /// </summary>
        public byte MaxAmount
        {
            get { return _maxAmount; }
            set { SetProperty(ref _maxAmount, value, nameof(MaxAmount)); }
        }

        string _leaderName;
        /// <summary>
        /// 首领昵称
        /// </summary>
        public string LeaderName
        {
            get { return _leaderName; }
            set { SetProperty(ref _leaderName, value, nameof(LeaderName)); }
        }

        string _announcement;
        /// <summary>
        /// 公告
        /// </summary>
        public string Announcement
        {
            get { return _announcement; }
            set { SetProperty(ref _announcement, value, nameof(Announcement)); }
        }

        int _number;
        public int Number
        {
            get { return _number; }
            set { SetProperty(ref _number, value, nameof(Number)); }
        }
    }
    protected override void OnStart()
    {
    }

    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SC_Request_FactionList, 帮派列表);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SC_Request_FactionList, 帮派列表);
    }

    private void 帮派列表(ExitGames.Client.Photon.EventData response)
    {
        // Key 1 holds one dictionary per faction; its count is logged before the rebuild.
        response.Parameters.TryReadDic(1, out IList factionList);
        Debug.LogFormat($"dis list count is {factionList.Count}");
        // The list and _selectedVm are both cleared, so no selection refers to an item from the
        // previous list.
        _selectedVm = null;
        ViewModelList.Clear();
        foreach (Dictionary<byte, object> item in factionList)
        {
            // Fields are read by numeric key, so the order of reads does not matter. Key 12 feeds
            // LeaderName and key 4 feeds the per-item announcement.
            item.TryReadDic(0, out ObjectId factionId);
            item.TryReadDic(2, out string name);
            item.TryReadDic(3, out byte level);

            item.TryReadDic(5, out byte joinedAmount);
            item.TryReadDic(6, out byte maxAmount);

            item.TryReadDic(8, out ObjectId announcerId);
            item.TryReadDic(12, out string announcer);

            item.TryReadDic(1, out int number);
            item.TryReadDic(4, out string announcement);

            ItemViewModel vm = new ItemViewModel(factionId)
            {
                FactionName = name,
                Level = level,
                Number = number,
                JoinedAmount = joinedAmount,
                MaxAmount = maxAmount,
                LeaderName = announcer,
                Announcement = announcement
            };

            // Casting to float before dividing avoids integer division, which would give 0 for any
            // faction that is not full. For example, 8/10 = 0.8 gives 爆满, 3/10 = 0.3 gives 中等 and
            // 2/10 = 0.2 gives 空闲. With maxAmount 0 the result is infinity (爆满); if joinedAmount
            // is also 0 it is NaN, which fails both comparisons and gives 空闲.
            float status = (float)joinedAmount / maxAmount;
            if (status >= 0.8f)
            {
                vm.AmountStatus = FactionMemberAmountStatus.爆满;
            }
            else if (status >= 0.3f)
            {
                vm.AmountStatus = FactionMemberAmountStatus.中等;
            }
            else
            {
                vm.AmountStatus = FactionMemberAmountStatus.空闲;
            }
            // vm is declared inside the loop, so each command's closure refers to its own item.
            vm.ClickCommand = new DelegateCommand(() => { OnClickFaction(vm); });
            ViewModelList.Add(vm);
        }
    }
    private void OnClickFaction(ItemViewModel vm)
    {
        // Clicking the selected item again toggles it off and shows the placeholder announcement,
        // leaving nothing selected.
        if (vm.Selected)
        {
            vm.Selected = false;
            Announcement = "无";
            _selectedVm = null;
            return;
        }
        // Clearing every flag first keeps at most one item selected.
        foreach (ItemViewModel item in ViewModelList)
        {
            item.Selected = false;
        }
        _selectedVm = vm;
        Announcement = vm.Announcement;
        vm.Selected = true;
    }
    protected override void OnShowStart()
    {
        // The list is requested again on every show; the reply rebuilds ViewModelList in 帮派列表.
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_Request_FactionList);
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






    private void OnFactionCreate(OperationResponse response)
    {
       
    }

    /// <summary>
    /// 创建帮派
    /// </summary>
    public void FactionCreate()
    {
        视图_帮派_创建帮派.Show();
    }

    /// <summary>
    /// 申请入帮
    /// </summary>
    public void 申请入帮()
    {
        // With no selection the join request is skipped without any message.
        if (_selectedVm == null)
        {
            return;
        }
        // The id sent is the one fixed on the item chosen in OnClickFaction.
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_Faction_Request_Join, _selectedVm.FactionId);
    }

    public void 一键申请()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_Faction_OneClickOperation);
    }
}
