/*
 * Admin and test panel that mostly forwards button presses to the server as operation events.
 * While the panel is shown, a coroutine requests online counts every second, and the count event
 * fills TotalActor, OnlineActor and OfflineActor. Choosing the robot tab requests the robot list,
 * whose event rebuilds RobotList. Clicking a robot makes it the single selection in
 * _selectedRobot; the robot commands send its Id and do nothing when no robot is selected. A
 * forced-offline event disconnects the client.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class 视图_管理员面板 : BaseViewModel<视图_管理员面板>
{
    /// <summary>
    /// Member names double as the strings ClickPageTab parses, so renaming a member changes which
    /// tab string selects it.
    /// </summary>
    public enum AdminPageTab : byte
    {
        首页 = 0,
        机器人 = 1,
    }
    
    
    public ObservableList<RobotItemViewModel> RobotList { get; set; } = new ObservableList<RobotItemViewModel>();
    
    /// <summary>
    /// Set only by OnClickRobot. Rebuilding RobotList does not clear it.
    /// </summary>
    private RobotItemViewModel _selectedRobot;
    
    /// <summary>
    /// Listeners exist only while the component is enabled, and OnDisable removes the same three.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.强制下线, On强制离线);
        NetworkFactory.AddSubEventListener(SubEventCode.管理员_获取在线人数, On管理员_获取在线人数);
        NetworkFactory.AddSubEventListener(SubEventCode.管理员_机器人列表, On管理员_机器人列表);
    }
    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.强制下线, On强制离线);
        NetworkFactory.RemoveSubEventListener(SubEventCode.管理员_获取在线人数, On管理员_获取在线人数);
        NetworkFactory.RemoveSubEventListener(SubEventCode.管理员_机器人列表, On管理员_机器人列表);
    }
    /// <summary>
    /// Each entry is a byte-keyed dictionary with keys 1 to 7: ObjectId, character type, name,
    /// level, power, online flag and player id.
    /// </summary>
    void On管理员_机器人列表(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList list);
        UnityEngine.Debug.LogFormat("On管理员_机器人列表:" + list.Count);
        RobotList.Clear();
        foreach (Dictionary<byte, object> item in list)
        {
            GameUtils.TryReadDic(item, 1, out ObjectId id);
            GameUtils.TryReadDic(item, 2, out byte characterType);
            GameUtils.TryReadDic(item, 3, out string playerName);
            GameUtils.TryReadDic(item, 4, out int level);
            GameUtils.TryReadDic(item, 5, out int power);
            GameUtils.TryReadDic(item, 6, out bool online);
            GameUtils.TryReadDic(item, 7, out int playerId);

            // Entries whose character type has no CharacterObject meta are logged and skipped, so
            // RobotList can be shorter than the list the server sent.
            CharacterObject meta = Hope.Common.Meta.MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterType);
            if (meta == null)
            {
                UnityEngine.Debug.LogErrorFormat("角色未找到:" + characterType);
                continue;
            }

            var vm = new RobotItemViewModel(meta, id);
            vm.PlayerName = playerName;
            vm.Level = level;
            vm.Power = power;
            vm.Online = online;
            vm.PlayerId = playerId;
            // The lambda captures this vm, so each row's command selects its own robot.
            vm.ClickCommand = new DelegateCommand(() => { OnClickRobot(vm); });
            RobotList.Add(vm);
        }
    }

    /// <summary>
    /// Clears Selected on every row before setting the clicked one, which keeps at most one robot
    /// selected.
    /// </summary>
    void OnClickRobot(RobotItemViewModel vm)
    {
        foreach (var robot in RobotList)
        {
            robot.Selected = false;
        }
        _selectedRobot = vm;
        _selectedRobot.Selected = true;
    }

    /// <summary>
    /// Keys 1, 2 and 3 carry the total, online and offline counts. They are stored as sent, with no
    /// check that they add up.
    /// </summary>
    void On管理员_获取在线人数(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out int total);
        GameUtils.TryReadDic(response.Parameters, 2, out int online);
        GameUtils.TryReadDic(response.Parameters, 3, out int offline);

        TotalActor = total;
        OnlineActor = online;
        OfflineActor = offline;
    }

    /// <summary>
    /// Any forced-offline event ends the connection, whatever its parameters.
    /// </summary>
    void On强制离线(EventData response)
    {
        NetworkFactory.Instance.Disconnect();
    }
    
    

    /// <summary>
    /// The test and scheduled-task methods below each send one operation and change no local state.
    /// Any result comes back only through server events.
    /// </summary>
    public void 测试断开()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试_断开连接);
    }

    public void 我要自杀()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试_猝死);
    }

    public void 角色升级()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试_角色升级);
    }

    public void 角色降级()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试_角色降级);
    }

    private short _battleId;

    public short BattleId
    {
        get { return _battleId; }
        set { SetProperty(ref _battleId, value); }
    }

    /// <summary>
    /// Sends whatever BattleId the input last bound.
    /// </summary>
    public void 模拟战斗()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试_模拟战斗, BattleId);
    }

    /// <summary>
    /// Sends PlayerId, PropName and PropAmount, in that order, from the panel's bound inputs.
    /// </summary>
    public void 发送道具()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试_发送道具, PlayerId, PropName, PropAmount);
    }

    public void 解锁战斗()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试_解锁战斗, PlayerId);
    }

    /// <summary>
    /// Sends a fixed amount rather than a bound input.
    /// </summary>
    public void 测试充值()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.充值_游戏币, 100000);
    }

    public void 每日凌晨5点()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.定时任务_每天早上5点);
    }

    public void 每日晚上6点()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.定时任务_每天晚上18点);
    }

    public void 每日晚上10点()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.定时任务_每天晚上22点);
    }

    public void 周一早晨9点()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.定时任务_每周一早上9点);
    }

    public void 周日晚上9点()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.定时任务_每周五晚上22点);
    }

    public void 每小时执行()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.定时任务_每小时执行);
    }

    public void 刷新抽奖()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.八卦阵_列表);
    }

    public void 刷新签到()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.领取奖励_七日签到_列表);
    }

    private string _robotName;

    public string RobotName
    {
        get { return _robotName; }
        set { SetProperty(ref _robotName, value); }
    }
    

    private byte _robotType;

    public byte RobotType
    {
        get { return _robotType; }
        set { SetProperty(ref _robotType, value); }
    }

    /// <summary>
    /// Sends RobotName and then RobotType. RobotList is not refreshed here, so a new robot shows up
    /// only after the robot list is requested again.
    /// </summary>
    public void 创建机器人()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.管理员_创建机器人, RobotName, RobotType);
    }

    /// <summary>
    /// This method and the robot commands below send the selected robot's ObjectId and do nothing
    /// when no robot is selected.
    /// </summary>
    public void 切换机器人身份()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_切换机器人身份, _selectedRobot.Id);
        }
    }

    public void 机器人参加联赛()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人参加大联赛, _selectedRobot.Id);
        }
    }

    public void 机器人退出联赛()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人退出大联赛, _selectedRobot.Id);
        }
    }

    public void 机器人通天塔加层()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人通天塔加层, _selectedRobot.Id);
        }
    }

    public void 机器人通天塔减层()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人通天塔减层, _selectedRobot.Id);
        }
    }

    public void 机器人组队()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人组队, _selectedRobot.Id);
        }
    }

    public void 机器人离队()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人离队, _selectedRobot.Id);
        }
    }

    public void 机器人上线()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人上线, _selectedRobot.Id);
        }
    }

    public void 机器人下线()
    {
        if (_selectedRobot != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人下线, _selectedRobot.Id);
        }
    }

    /// <summary>
    /// Unlike the other robot commands, this one sends no robot id and needs no selection.
    /// </summary>
    public void 机器人移动()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人移动);
    }

    /// <summary>
    /// Row for one robot. Id is the server ObjectId that the robot commands send, and
    /// CharacterObject is the meta entry matched by character type.
    /// </summary>
    public class RobotItemViewModel : BindableObject
    {
        public CharacterObject CharacterObject;
        public ObjectId Id;

        public RobotItemViewModel(CharacterObject meta, ObjectId id)
        {
            this.Id = id;
            CharacterObject = meta;
            // The icon comes from the character's ModelMeta.IconPrefab.
            Sprite = meta.ModelMeta.IconPrefab;
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }


        private long _power;

        /// <summary>
        /// Declared as long, though the list handler assigns an int read from key 5.
        /// </summary>
        public long Power
        {
            get { return _power; }
            set { SetProperty(ref _power, value); }
        }

        private string _playerName;

        public string PlayerName
        {
            get { return _playerName; }
            set { SetProperty(ref _playerName, value); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }


        private bool _online;

        public bool Online
        {
            get { return _online; }
            set { SetProperty(ref _online, value); }
        }

        private int _level;

        public int Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value); }
        }


        private int _playerId;

        public int PlayerId
        {
            get { return _playerId; }
            set { SetProperty(ref _playerId, value); }
        }


        private string _factionName;

        public string FactionName
        {
            get { return _factionName; }
            set { SetProperty(ref _factionName, value); }
        }
    }

    /// <summary>
    /// Sends a count request, waits one second, then starts a fresh copy of itself before this one
    /// ends. Requests therefore repeat about once a second until StopAllCoroutines runs in
    /// OnHideStart.
    /// </summary>
    IEnumerator CheckActorAmount()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.管理员_获取在线人数);
        yield return new UnityEngine.WaitForSeconds(1f);
        StartCoroutine(CheckActorAmount());
    }

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
        // Each show starts a new polling chain. Hiding stops every coroutine on this component,
        // including this one.
        StartCoroutine(CheckActorAmount());
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
        StopAllCoroutines();
    }

    protected override void OnHideFinished()
    {
    }


    /// <summary>
    /// Panel-level player id typed by the admin and used by 发送道具 and 解锁战斗. It is separate from the
    /// robot rows' PlayerId.
    /// </summary>
    private int _playerId;

    public int PlayerId
    {
        get { return _playerId; }
        set { SetProperty(ref _playerId, value); }
    }

    private string _propName;

    public string PropName
    {
        get { return _propName; }
        set { SetProperty(ref _propName, value); }
    }

    private int _propAmount;

    public int PropAmount
    {
        get { return _propAmount; }
        set { SetProperty(ref _propAmount, value); }
    }


    private int _totalActor;

    public int TotalActor
    {
        get { return _totalActor; }
        set { SetProperty(ref _totalActor, value); }
    }

    private int _onlineActor;

    public int OnlineActor
    {
        get { return _onlineActor; }
        set { SetProperty(ref _onlineActor, value); }
    }

    private int _offlineActor;

    public int OfflineActor
    {
        get { return _offlineActor; }
        set { SetProperty(ref _offlineActor, value); }
    }

    /// <summary>
    /// Reads the server currently selected in 视图_服务器列表 each time it is accessed. It has no setter,
    /// so it raises no change notification.
    /// </summary>
    public string ServerName
    {
        get { return 视图_服务器列表.SelectedServer.name; }
    }

    private float _brightnessMax;

    public float BrightnessMax
    {
        get { return _brightnessMax; }
        set { SetProperty(ref _brightnessMax, value); }
    }


    private float _mmoBar;

    public float MmoBar
    {
        get { return _mmoBar; }
        set { SetProperty(ref _mmoBar, value); }
    }

    private float _mmoMin;

    public float MmoMin
    {
        get { return _mmoMin; }
        set { SetProperty(ref _mmoMin, value); }
    }

    private float _mmoMax;

    public float MmoMax
    {
        get { return _mmoMax; }
        set { SetProperty(ref _mmoMax, value); }
    }

    /// <summary>
    /// Passes GameManager.AdminModel through unchanged, also without change notification.
    /// </summary>
    public bool AdminModel
    {
        get { return GameManager.AdminModel; }
    }


    private AdminPageTab _pageTab;

    public AdminPageTab PageTab
    {
        get { return _pageTab; }
        set { SetProperty(ref _pageTab, value); }
    }

    /// <summary>
    /// Enum.TryParse accepts member names and numeric strings, so "机器人" or "1" selects the robot
    /// tab, and a string that fails to parse falls back to 首页. Only the robot tab sends a request,
    /// and it does so on every click, so clicking it again reloads RobotList.
    /// </summary>
    public void ClickPageTab(string tabName)
    {
        bool result = System.Enum.TryParse(tabName, out AdminPageTab tabValue);
        if (result)
        {
            PageTab = tabValue;
        }
        else
        {
            PageTab = AdminPageTab.首页;
        }

        if (PageTab == AdminPageTab.机器人)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.管理员_机器人列表);
        }
    }
}
