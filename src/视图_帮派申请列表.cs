/*
 * Shows the pending join requests for the player's faction and lets each one be accepted or
 * rejected. Starting to show the view sends FactionAskForJoin, and the list is filled only later,
 * when a FactionApplyList sub-event arrives while the component is enabled. Each event replaces
 * ViewModelList with one row per applicant. Each row keeps its applicant ObjectId and has click,
 * accept and reject commands bound to that row. Accept and reject both send the FactionReject
 * operation with the id and a flag, and a row click keeps at most one row selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_帮派申请列表 : BaseViewModel<视图_帮派申请列表>
{
    protected override void OnStart()
    {
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so list events only update the view while it is
        // enabled.
        NetworkFactory.AddSubEventListener(SubEventCode.FactionApplyList, 帮派_申请列表);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.FactionApplyList, 帮派_申请列表);
    }

    private void 帮派_申请列表(EventData response)
    {
        // Key 1 holds the list of applicants, and each entry is a byte-keyed dictionary.
        GameUtils.TryReadDic(response.Parameters, 1, out IList memberList);
        Debug.LogFormat("帮派_申请列表 member count is " + memberList.Count);

        // Cleared so that a repeated event replaces the rows rather than appending to them.
        ViewModelList.Clear();


        foreach (Dictionary<byte, object> item in memberList)
        {
            // Keys 0, 2, 3, 4 and 6 give the id, name, level, race and last active time.
            GameUtils.TryReadDic(item, 0, out ObjectId objectId);
            GameUtils.TryReadDic(item, 2, out string memberName);
            GameUtils.TryReadDic(item, 4, out RaceTypeCode raceTypeCode);
            GameUtils.TryReadDic(item, 3, out byte level);

            GameUtils.TryReadDic(item, 6, out DateTime lastActiveTime);

            var vm = new ItemViewModel(objectId)
            {
                MemberName = memberName,
                Level = level,
                Race = raceTypeCode,
                LastActiveTime = lastActiveTime.ToString(CultureInfo.InvariantCulture),
            };
            // vm is declared inside the loop, so each of the three closures acts on its own row.
            vm.ClickCommand = new DelegateCommand(() => { OnClickMember(vm); }, null);
            vm.AcceptCommand = new DelegateCommand(() => { OnAccept(vm); }, null);
            vm.RejectCommand = new DelegateCommand(() => { OnReject(vm); }, null);
            ViewModelList.Add(vm);
        }
    }

    private void OnReject(ItemViewModel vm)
    {
        // The flag false marks a rejection, so the server receives [id, false].
        NetworkFactory.SendOperationEvent(OperationEventCode.FactionReject, new object[] { vm.Id, false });
    }

    private void OnAccept(ItemViewModel vm)
    {
        // The flag true marks an acceptance, so the server receives [id, true].
        NetworkFactory.SendOperationEvent(OperationEventCode.FactionReject, new object[] { vm.Id, true });
    }

    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// Plain field that is not raised to the bindings, and is only used when building the
        /// requests.
        /// </summary>
        public ObjectId Id;

        public ItemViewModel(ObjectId id)
        {
            Id = id;
        }

        private string _memberName;

        private byte _level;

        private RaceTypeCode _race;

        private string _lastActiveTime;

        private bool _selected;
        private ICommand _clickCommand;
        private ICommand _acceptCommand;
        private ICommand _rejectCommand;

        public string MemberName
        {
            get => _memberName;
            set => this.SetProperty(ref _memberName, value);
        }

        public byte Level
        {
            get => _level;
            set => this.SetProperty(ref _level, value);
        }

        public RaceTypeCode Race
        {
            get => _race;
            set => this.SetProperty(ref _race, value);
        }

        public string LastActiveTime
        {
            get => _lastActiveTime;
            set => this.SetProperty(ref _lastActiveTime, value);
        }

        public bool Selected
        {
            get => _selected;
            set => this.SetProperty(ref _selected, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => this.SetProperty(ref _clickCommand, value);
        }

        public ICommand AcceptCommand
        {
            get => _acceptCommand;
            set => this.SetProperty(ref _acceptCommand, value);
        }

        public ICommand RejectCommand
        {
            get => _rejectCommand;
            set => this.SetProperty(ref _rejectCommand, value);
        }
    }

    /// <summary>
    /// Single selection: clicking a selected row clears it, and otherwise every row is cleared
    /// before this one is selected. If A is selected, clicking B leaves only B selected, and
    /// clicking B again leaves none.
    /// </summary>
    private void OnClickMember(ItemViewModel vm)
    {
        if (vm.Selected)
        {
            vm.Selected = false;

            return;
        }

        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }

        vm.Selected = true;
    }

    public void FactionSetting()
    {
        视图_帮派_帮派设置.Show();
    }

    protected override void OnShowStart()
    {
        // Only requests the data, and the rows are built when the reply event reaches the
        // listener.
        NetworkFactory.SendOperationEvent(OperationEventCode.FactionAskForJoin);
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

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    private void OnFactionMemberList(OperationResponse response)
    {
    }
}
