/*
 * Keeps the team dock's bindable state in step with server team events. OnEnable subscribes four
 * handlers and OnDisable removes them. The full-team event rebuilds ItemList with one
 * ItemViewModel per member; the other events update one member's level, empty the rows when the
 * team is left, or clear the matching flag. The public methods either send an operation event with
 * an empty payload or only log. Clicking a member row sends that row's Id to the server.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using static 视图_队员Dock;
using static 视图_队员Dock.ItemViewModel;

public class 视图_队员Dock : BaseViewModel<视图_队员Dock>
{
    public ItemViewModel 队员1 { get; set; } = new ItemViewModel();
    public ItemViewModel 队员2 { get; set; } = new ItemViewModel();
    public ItemViewModel 队员3 { get; set; } = new ItemViewModel();

    bool hasTeam;
    public bool HasTeam
    {
        get => hasTeam;
        set
        {
            // Clearing team membership also clears leadership, and does so before HasTeam raises
            // its own change, so a binding never sees HasTeam false while IsTeamLeader is still
            // true.
            if (value == false)
                IsTeamLeader = false;
            SetProperty(ref hasTeam, value);
        }
    }

    bool isTeamLeader;
    public bool IsTeamLeader { get => isTeamLeader; set => SetProperty(ref isTeamLeader, value); }

    bool acceptMirror;
    public bool AcceptMirror { get => acceptMirror; set => SetProperty(ref acceptMirror, value); }

    bool teamMatching;
    public bool TeamMatching { get => teamMatching; set => SetProperty(ref teamMatching, value); }

    public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();

    private void OnEnable()
    {
        // Each handler added here is removed in OnDisable with the same code, so a disabled dock
        // receives no team events.
        NetworkFactory.AddSubEventListener(SubEventCode.全队信息, 队伍_全队信息);
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_停止匹配, 队伍_停止匹配);
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_离开, 队伍_离开);
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_队员升级, 队伍_队员升级);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.全队信息, 队伍_全队信息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_停止匹配, 队伍_停止匹配);
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_离开, 队伍_离开);
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_队员升级, 队伍_队员升级);
    }

    private void 队伍_队员升级(EventData response)
    {
        // Parameter 1 is the member's ObjectId and parameter 2 is the new level.
        GameUtils.TryReadDic<ObjectId>(response.Parameters, 1, out var id);
        GameUtils.TryReadDic<int>(response.Parameters, 2, out var lvl);
        // The row is found by Id, so a level event for a player with no row changes nothing.
        var item = ItemList.FirstOrDefault((ItemViewModel p) => p.Id == id);
        if (item != null)
            item.Level = lvl;
    }

    private void 队伍_离开(EventData response)
    {
        // Rows are emptied with Reset but stay in ItemList; only the next full-team event replaces
        // them.
        foreach (var item in ItemList)
        {
            item.Reset();
        }
        IsTeamLeader = false;
        HasTeam = false;
        TeamMatching = false;
    }

    private void 队伍_停止匹配(EventData response)
    {
        TeamMatching = false;
    }

    /// <summary>
    /// Parameter 1 is the leader's id, 2 is the matching flag, and 3 is a list of per-member
    /// dictionaries keyed 1 to 7.
    /// </summary>
    private void 队伍_全队信息(EventData response)
    {
        GameUtils.TryReadDic<ObjectId>(response.Parameters, 1, out var leader);
        GameUtils.TryReadDic<bool>(response.Parameters, 2, out var teamMatching);
        GameUtils.TryReadDic<IList>(response.Parameters, 3, out var dic);
        UnityEngine.Debug.LogFormat("队伍_全队信息 dock");
        TeamMatching = teamMatching;
        HasTeam = true;
        // The local player leads only when the leader id from the event equals HeroManager.Id.
        if (leader == HeroManager.Id)
        {
            IsTeamLeader = true;
        }
        else
        {
            IsTeamLeader = false;
        }

        // Old rows are Reset before the list is cleared, so anything still bound to those objects
        // shows empty values.
        foreach (var item in ItemList)
            item.Reset();
        ItemList.Clear();

        foreach (Dictionary<byte, object> subDic in dic)
        {
            // Each value is unboxed to its exact type, so a field sent with a different numeric
            // type throws InvalidCastException and stops the rebuild partway.
            var id = (ObjectId)subDic[1];
            var modelId = (short)subDic[2];
            var lvl = (byte)subDic[3];
            var name = (string)subDic[4];
            var title = (string)subDic[5];
            var race = (RaceTypeCode)subDic[6];
            var mmoType = (MmoTypeCode)subDic[7];

            ItemViewModel vm = new ItemViewModel();
            bool isLeader = id == leader;
            vm.Load(id, race, modelId, lvl, name, title, mmoType, isLeader);
            ItemList.Add(vm);
        }

        // False compares below true, so non-leader rows sort ahead of the leader row: for members
        // leader, A and B the result is A and B followed by the leader.
        ItemList.Sort((ItemViewModel a, ItemViewModel b) =>
        {
            return a.IsLeader.CompareTo(b.IsLeader);
        });
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnStart()
    {
        ItemList.Clear();
    }

    protected override void OnShowStart() { }

    protected override void OnShowFinished() { }

    protected override void OnHideStart() { }

    protected override void OnHideFinished() { }
    /// <summary>
    /// 创建队伍
    /// </summary>
    public void 创建队伍()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.队伍_创建, new object[] { });
    }

    /// <summary>
    /// 离开队伍
    /// </summary>
    public void 离开队伍()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.队伍_离开, new object[] { });
    }

    /// <summary>
    /// 开始匹配
    /// </summary>
    public void 开始匹配(bool startMatching)
    {
        // Only the request is sent here; TeamMatching changes only when the full-team or
        // stop-matching event arrives.
        if (startMatching)
            NetworkFactory.SendOperationEvent(OperationEventCode.队伍_开始匹配, new object[] { });
        else
            NetworkFactory.SendOperationEvent(OperationEventCode.队伍_停止匹配, new object[] { });
    }

    /// <summary>
    /// 申请列表
    /// </summary>
    public void 申请列表()
    {
        UnityEngine.Debug.LogFormat("申请列表");
    }

    /// <summary>
    /// 邀请入队
    /// </summary>
    public void 邀请入队()
    {
        UnityEngine.Debug.LogFormat("邀请入队");
    }

    /// <summary>
    /// 世界喊话
    /// </summary>
    public void 世界喊话()
    {
        UnityEngine.Debug.LogFormat("世界喊话");
    }


    public enum TeamMemberType : byte
    {
        队长,
        队员,
        幻象
    }


    /// <summary>
    /// One team member row: identity, level, display text, model icon and a click command.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private ICommand _clickCommand;
        private ObjectId _id;
        private bool _isLeader;
        private bool _isMirror;
        private TeamMemberType _memberType;
        private string _name;
        private string _title;
        private int _level;
        private string _race;
        private string _modelName;
        private string _sprite;

        public ItemViewModel()
        {
            // The command is created once per row, and OnClick reads Id when it runs, so a row
            // reused by Load sends its current member's Id.
            ClickCommand = new DelegateCommand(OnClick);
        }

        void OnClick()
        {
            UnityEngine.Debug.LogFormat("you clicked at " + Id);
            NetworkFactory.SendOperationEvent(OperationEventCode.队伍_请求菜单, new object[] { Id });
        }

        public ICommand ClickCommand { get => _clickCommand; set => SetProperty(ref _clickCommand, value); }
        /// <summary>
        /// Plain field, not bindable; it holds the meta row found by Load, or null when no row
        /// matched.
        /// </summary>
        public ModelObject ModelMeta;
        public void Load(ObjectId id, RaceTypeCode race, short modelId, byte level, string playerName, string playerTitle, MmoTypeCode mmoType, bool isLeader)
        {
            Id = id;
            Level = level;
            IsLeader = isLeader;
            Name = playerName;
            // Only MmoTypeCode.Mirror marks the member as a mirror; every other type counts as a
            // normal member.
            if (mmoType == MmoTypeCode.Mirror)
                IsMirror = true;
            else
                IsMirror = false;
            Title = playerTitle;
            
            ModelMeta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
            // Race, ModelName and Sprite are set only when a meta row exists; otherwise they keep
            // whatever value they had.
            if(ModelMeta != null)
            {
                Race = race.ToString();
                ModelName = ModelMeta.Name;
                Sprite = ModelMeta.IconPrefab;
            }
            // Leadership wins over mirror status: a leader whose type is Mirror still gets 队长.
            if (IsLeader)
                MemberType = TeamMemberType.队长;
            else if (IsMirror)
                MemberType = TeamMemberType.幻象;
            else
                MemberType = TeamMemberType.队员;

        }

        /// <summary>
        /// Clears only Id, Level, IsLeader, Name and Title; IsMirror, MemberType, Race, ModelName
        /// and Sprite keep their last values.
        /// </summary>
        public void Reset()
        {
            Id = ObjectId.Empty;
            Level = 0;
            IsLeader = false;
            Name = "";
            Title = "";
        }


        IEnumerator Test()
        {
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        public ObjectId Id { get => _id; set => SetProperty(ref _id, value); }
        public bool IsLeader { get => _isLeader; set => SetProperty(ref _isLeader, value); }
        public bool IsMirror { get => _isMirror; set => SetProperty(ref _isMirror, value); }
        public TeamMemberType MemberType { get => _memberType; set => SetProperty(ref _memberType, value); }
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public int Level { get => _level; set => SetProperty(ref _level, value); }
        public string Race { get => _race; set => SetProperty(ref _race, value); }
        public string ModelName { get => _modelName; set => SetProperty(ref _modelName, value); }
        public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }
    }

}
