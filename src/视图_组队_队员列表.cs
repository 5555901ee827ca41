/*
 * Maintains the team panel as three fixed member slots plus team-state flags, all updated from
 * server pushes handled only while the component is enabled. A full team-info event resets every
 * slot and reloads them in order from the server's member list, and a leave event resets them and
 * clears the flags. A level-up event patches one slot by Id, and an applicant alert sets a flag
 * that the UI clears on click. Creating, leaving and matching only send operation codes and wait
 * for the server's events to change local state.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MEC;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class 视图_组队_队员列表 : BaseViewModel<视图_组队_队员列表>
{
    private bool hasTeam;
    /// <summary>
    /// 是否是队长
    /// </summary>
    private bool isTeamLeader;
    private bool acceptMirror;
    /// <summary>
    /// 新的有人加入队伍，或者有人申请入队的情况下
    /// </summary>
    private bool _newTeamMemberAlert;
    private bool teamMatching;

    /// <summary>
    /// Three fixed slots. OnStart puts them into ItemList, and the handlers below never add or
    /// remove entries, only reset and reload them, so at most three members are shown.
    /// </summary>
    public ItemViewModel 队员1 { get; set; } = new ItemViewModel();
    public ItemViewModel 队员2 { get; set; } = new ItemViewModel();
    public ItemViewModel 队员3 { get; set; } = new ItemViewModel();
    public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();

    public class ItemViewModel : BindableObject
    {
        public ModelObject ModelMeta;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => this.SetProperty(ref _clickCommand, value);
        }
        public ObjectId Id
        {
            get => _id;
            set => this.SetProperty(ref _id, value);
        }
        public bool Ready
        {
            get => _ready;
            set => this.SetProperty(ref _ready, value);
        }
        public bool IsLeader
        {
            get => _isLeader;
            set => this.SetProperty(ref _isLeader, value);
        }
        public bool IsMirror
        {
            get => _isMirror;
            set => this.SetProperty(ref _isMirror, value);
        }
        public string Name
        {
            get => _name;
            set => this.SetProperty(ref _name, value);
        }
        public string Title
        {
            get => _title;
            set => this.SetProperty(ref _title, value);
        }

        public int Level
        {
            get => _level;
            set => this.SetProperty(ref _level, value);
        }
        public string Race
        {
            get => _race;
            set => this.SetProperty(ref _race, value);
        }

        public string ModelName
        {
            get => _modelName;
            set => this.SetProperty(ref _modelName, value);
        }

        private ICommand _clickCommand;
        private ObjectId _id;
        private bool _ready;
        private bool _isLeader;
        private bool _isMirror;
        private string _name;
        private string _title;
        private int _level;
        private string _race;
        private string _modelName;

        public ItemViewModel()
        {
            ClickCommand = new DelegateCommand(OnClick);
        }

        /// <summary>
        /// Clicking a slot sends a kick request carrying that slot's current Id.
        /// </summary>
        void OnClick()
        {
            Debug.LogFormat("you clicked at " + Id);
            NetworkFactory.SendOperationEvent(OperationEventCode.队伍_踢对方出队, Id);
        }
        /// <summary>
        /// Marks the slot as taken by setting Ready, and clears IsLeader, so callers must set
        /// IsLeader after Load. Race and ModelName change only when modelId is found in the
        /// ModelObject table.
        /// </summary>
        public void Load(ObjectId id, RaceTypeCode race, short modelId, byte level, string playerName, string playerTitle, bool isMirror)
        {
            Id = id;
            Level = level;
            IsLeader = false;
            Name = playerName;
            IsMirror = isMirror;
            Title = playerTitle;
            ModelMeta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
            if (ModelMeta != null)
            {
                Race = race.ToString();
                ModelName = ModelMeta.Name;
            }

            Ready = true;
        }
        /// <summary>
        /// Setting Ready to false frees the slot for reuse by 队伍_全队信息. Race, ModelName, ModelMeta
        /// and IsMirror keep their values.
        /// </summary>
        public void Reset()
        {
            Id = ObjectId.Empty;
            Level = 0;
            IsLeader = false;
            Name = "";
            Title = "";
            Ready = false;
        }

        IEnumerator Test()
        {
            yield return new WaitForEndOfFrame();
        }
    }


    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_全队信息, 队伍_全队信息);
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_停止匹配, 队伍_停止匹配);
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_离开, 队伍_离开);
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_队员升级, 队伍_队员升级);
        NetworkFactory.AddSubEventListener(SubEventCode.Alert_新队员申请, Alert_新队员申请);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_全队信息, 队伍_全队信息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_停止匹配, 队伍_停止匹配);
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_离开, 队伍_离开);
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_队员升级, 队伍_队员升级);
        NetworkFactory.RemoveSubEventListener(SubEventCode.Alert_新队员申请, Alert_新队员申请);
    }

    void Alert_新队员申请(EventData response)
    {
        Debug.LogFormat($"----- 收到了新队员申请，赶快处理一下吧");
        NewTeamMemberAlert = true;
    }
    public void NewTeamMemberAlert_Onclick()
    {
        NewTeamMemberAlert = false;
    }
    /// <summary>
    /// Key 1 is the member Id and key 2 the new level; an Id not held by any slot is ignored.
    /// </summary>
    void 队伍_队员升级(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out ObjectId _id);
        GameUtils.TryReadDic(response.Parameters, 2, out int _level);
        var vm = ItemList.FirstOrDefault(p => p.Id == _id);
        if (vm != null)
        {
            Debug.LogFormat($"队员升级:{_id},{_level}");
            vm.Level = _level;
        }
    }

    void 队伍_离开(EventData response)
    {
        foreach (var vm in ItemList)
        {
            vm.Reset();
        }
        IsTeamLeader = false;
        HasTeam = false;
        TeamMatching = false;
    }

    void 队伍_停止匹配(EventData response)
    {
        TeamMatching = false;
    }

    /// <summary>
    /// Full team snapshot. Key 1 is the leader Id, compared with HeroManager.Id to set
    /// IsTeamLeader; key 2 is the matching flag; key 3 is a list of member dictionaries. All slots
    /// are reset first, so members are placed from scratch.
    /// </summary>
    void 队伍_全队信息(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id);
        GameUtils.TryReadDic(response.Parameters, 2, out bool teamMatching);
        GameUtils.TryReadDic(response.Parameters, 3, out IList Tmsl);
        TeamMatching = teamMatching;
        HasTeam = true;
        if (id == HeroManager.Id)
        {
            IsTeamLeader = true;
        }
        else
        {
            IsTeamLeader = false;
        }
        foreach (var vm in ItemList)
        {
            vm.Reset();
        }
        foreach (Dictionary<byte, object> dicx in Tmsl)
        {
            // Direct casts unbox the values, so each boxed type must match exactly (short model
            // id, byte level and leader flag). Any other numeric type throws InvalidCastException.
            ObjectId _Id = (ObjectId)dicx[1];
            short _ModelId = (short)dicx[2];
            byte _Level = (byte)dicx[3];
            string _Name = (string)dicx[4];
            string _Title = (string)dicx[5];
            byte _Leader = (byte)dicx[6];
            MmoTypeCode _Race = (MmoTypeCode)dicx[7];
            // Members fill the first free slots in order. For example, with two members, slots 1
            // and 2 are loaded and slot 3 stays reset; a fourth member finds no free slot and is
            // logged and skipped.
            var vm = ItemList.FirstOrDefault(p => p.Ready == false);
            if (vm == null)
            {
                Debug.LogFormat($"not found team vm");
                continue;
            }
            vm.Ready = true;
            vm.Load(_Id, 0, _ModelId, _Level, _Name, _Title, false);
            // Must follow Load, which resets IsLeader; a leader byte of 1 marks this member as
            // leader.
            vm.IsLeader = _Leader == 1;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Building ItemList from the three slot properties makes the bound list and the 队员 properties
    /// share the same objects, so updates through either show in both.
    /// </summary>
    protected override void OnStart()
    {
        //初使化队员数据
        ItemList.Clear();
        ItemList.Add(队员1);
        ItemList.Add(队员2);
        ItemList.Add(队员3);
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

    public bool HasTeam
    {
        get => hasTeam;
        set
        {
            // IsTeamLeader is cleared before hasTeam is stored, so losing the team never leaves a
            // stale leader flag.
            if (!value) IsTeamLeader = false;
            this.SetProperty(ref hasTeam, value);
        }
    }

    public bool NewTeamMemberAlert
    {
        get => _newTeamMemberAlert;
        set => this.SetProperty(ref _newTeamMemberAlert, value);
    }

    public bool IsTeamLeader
    {
        get => isTeamLeader;
        set => this.SetProperty(ref isTeamLeader, value);
    }

    public bool AcceptMirror
    {
        get => acceptMirror;
        set => this.SetProperty(ref acceptMirror, value);
    }

    public bool TeamMatching
    {
        get => teamMatching;
        set => this.SetProperty(ref teamMatching, value);
    }
    public void 创建队伍()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.队伍_创建);
    }

    public void 离开队伍()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.队伍_离开);
    }

    /// <summary>
    /// Only sends the request. TeamMatching is updated from the server's team-info and
    /// stop-matching events, not here.
    /// </summary>
    public void 开始匹配(bool startMatching)
    {
        if (startMatching)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.队伍_申请匹配);
        }
        else
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.队伍_停止匹配);

        }
    }

    public void 申请列表()
    {
        Debug.LogFormat($"申请列表");
    }

    public void 邀请入队()
    {
        Debug.LogFormat($"邀请入队");
    }

    public void 世界喊话()
    {
        Debug.LogFormat($"世界喊话");

    }
}
