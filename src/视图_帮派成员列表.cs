/*
 * Shows the faction member roster. Showing it sends two requests, one for the member list and one
 * for the faction info. The list reply rebuilds ViewModelList from per-member dictionaries and
 * sets TotalAmount, while the info reply sets MyRole and Announcement. The two handlers touch
 * different properties, so they can be processed in either order. A pushed join alert raises
 * NewMemberAlert until Alert_Onclick clears it, and clicking a member selects it and requests that
 * member's details by id.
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

public class 视图_帮派成员列表 : BaseViewModel<视图_帮派成员列表>
{
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();


    string _announcement;
    public string Announcement
    {
        get { return _announcement; }
        set { SetProperty(ref _announcement, value, nameof(Announcement)); }
    }


    FactionRoleType _myRole;
    public FactionRoleType MyRole
    {
        get { return _myRole; }
        set { SetProperty(ref _myRole, value, nameof(MyRole)); }
    }

    bool _newMemberAlert;
    public bool NewMemberAlert
    {
        get { return _newMemberAlert; }
        set { SetProperty(ref _newMemberAlert, value, nameof(NewMemberAlert)); }
    }

    /// <summary>
    /// Member count after the last list rebuild, narrowed from the list's int count.
    /// </summary>
    short _totalAmount;
    public short TotalAmount
    {
        get { return _totalAmount; }
        set { SetProperty(ref _totalAmount, value, nameof(TotalAmount)); }
    }
    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// Plain field with no change notification; it is used only as the argument of the member
        /// info request.
        /// </summary>
        public ObjectId Id;
        public ItemViewModel(ObjectId id)
        {
            Id = id;
        }
        string _memberName;
        public string MemberName
        {
            get { return _memberName; }
            set { SetProperty(ref _memberName, value, nameof(MemberName)); }
        }

        byte _level;
        public byte Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value, nameof(Level)); }
        }

        FactionRoleType _role;
        public FactionRoleType Role
        {
            get { return _role; }
            set { SetProperty(ref _role, value, nameof(Role)); }
        }

        RaceTypeCode _race;
        public RaceTypeCode Race
        {
            get { return _race; }
            set { SetProperty(ref _race, value, nameof(Race)); }
        }

        int _totalScore;
        public int TotalScore
        {
            get { return _totalScore; }
            set { SetProperty(ref _totalScore, value, nameof(TotalScore)); }
        }

        string _lastActiveTime;
        public string LastActiveTime
        {
            get { return _lastActiveTime; }
            set { SetProperty(ref _lastActiveTime, value, nameof(LastActiveTime)); }
        }

        int _battleFactionScore;
        public int BattleFactionScore
        {
            get { return _battleFactionScore; }
            set { SetProperty(ref _battleFactionScore, value, nameof(BattleFactionScore)); }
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
    }
    protected override void OnStart()
    {

    }

    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SC_Request_FactionMemberList, 成员列表);
        // This view handles the same faction-info reply event as 视图_帮派内政, but uses only the role
        // and the announcement.
        NetworkFactory.AddSubEventListener(SubEventCode.SC_Request_FactionInfo, 帮派_帮派详情);
        NetworkFactory.AddSubEventListener(SubEventCode.SC_Faction_NewMemberToJoinAlert, Alert_帮派成员申请列表);
    }
    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SC_Request_FactionMemberList, 成员列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SC_Request_FactionInfo, 帮派_帮派详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SC_Faction_NewMemberToJoinAlert, Alert_帮派成员申请列表);
    }

    private void Alert_帮派成员申请列表(ExitGames.Client.Photon.EventData response)
    {
        // The push's contents are not read; any alert just sets the flag.
        NewMemberAlert = true;
    }

    public void Alert_Onclick()
    {
        NewMemberAlert = false;
    }


    private void 帮派_帮派详情(EventData response)
    {
        // Same key layout as in 视图_帮派内政: key 1 is the player's member record and key 2 is the
        // faction record.
        response.Parameters.TryReadDic(1, out Dictionary<byte, object> memberDic);
        response.Parameters.TryReadDic(2, out Dictionary<byte, object> factionDic);
        FactionMemberEntity faction_member = new FactionMemberEntity();
        NetworkDataContract<FactionMemberEntity>.Deserialize(memberDic, faction_member);

        FactionEntity faction = new FactionEntity();
        NetworkDataContract<FactionEntity>.Deserialize(factionDic, faction);


        MyRole = faction_member.Role;

        Announcement = faction.Announcement;
    }

    private void 成员列表(EventData response)
    {
        response.Parameters.TryReadDic(1, out IList memberList);

        Debug.LogFormat($"faction member count is {memberList.Count}");
        // Clearing before refilling means the roster reflects only the latest reply, and selection
        // flags are lost with the old items.
        ViewModelList.Clear();
        foreach (Dictionary<byte, object> item in memberList)
        {
            // The keys are not contiguous: 11 is the name, 12 the level, 13 the race, 14 the
            // minutes since last activity and 15 the battle score.
            item.TryReadDic(0, out ObjectId id);
            item.TryReadDic(11, out string n);
            item.TryReadDic(2, out FactionRoleType role);


            item.TryReadDic(13, out RaceTypeCode race);
            item.TryReadDic(12, out byte level);
            item.TryReadDic(5, out int score);
            item.TryReadDic(15, out int battleFactionScore);
            item.TryReadDic(14, out short lastActive);

            ItemViewModel vm = new ItemViewModel(id)
            {
                MemberName = n,
                Role = role,
                Level = level,
                Race = race,
                TotalScore = score,
                BattleFactionScore = battleFactionScore

            };
            // lastActive is the number of minutes since last activity. 0 reads as online, 1 to 59
            // as that many minutes (25 gives "25分钟"), and 60 or more as over one hour.
            if (lastActive == 0)
            {
                vm.LastActiveTime = "<color=green>在线</color>";
            }
            else if (lastActive < 60)
            {
                vm.LastActiveTime = lastActive + "分钟";
            }
            else
            {
                vm.LastActiveTime = "超过1小时";
            }
            // Each command captures its own vm because vm is declared inside the loop.
            vm.ClickCommand = new DelegateCommand(() => { OnClickMember(vm); });

            ViewModelList.Add(vm);
        }

        // Set after the loop so the count matches the rebuilt list, including 0 when the reply is
        // empty.
        TotalAmount = (short)ViewModelList.Count;
    }

    /// <summary>
    /// 点击成员 面板显示详细信息
    /// </summary>
    /// <param name="vm"></param>
    private void OnClickMember(ItemViewModel vm)
    {
        // Unlike the faction list, there is no toggle: clicking a member that is already selected
        // keeps it selected and requests its details again.
        foreach (ItemViewModel item in ViewModelList)
        {
            item.Selected = false;
        }
        vm.Selected = true;
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_FactionMemberInfo, vm.Id);
    }

    /// <summary>
    /// 帮派设置
    /// </summary>
    public void FactionSetting()
    {
        视图_帮派_帮派设置.Show();
    }

    protected override void OnShowStart()
    {
        // Both requests are sent on every show so the roster and the faction header refresh
        // together.
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_Request_FactionMemberList);
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_Request_FactionInfo);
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








    private void OnFactionMemberList(OperationResponse response)
    {
       
    }
}
