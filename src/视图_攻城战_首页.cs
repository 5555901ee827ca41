/*
 * Runs the siege-war home screen: it sends a request for the chosen tab, listens for the matching
 * sub-events, and turns each reply into bindable view models for cities, official positions, past
 * kings and candidate players. ClickPageTab is where every refresh starts. It runs when the view
 * shows, after an award reply and when an assignment begins, and the handlers registered in
 * OnEnable fill the lists it asks for. A coroutine running once a second advances each city's stay
 * timer between server updates. Assigning a post runs in order: OnClickAssign picks the position,
 * the member list arrives, OnClickPlayer picks a player, and 确认分配官职 sends both ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Animancer;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using ExitGames.Client.Photon;
using MEC;
using MongoDB.Bson;
using Photon;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Holds the screen's bound collections and the shared KingVm and SelectedPosition instances. The
/// contents of these are replaced, but the instances are kept, so bindings stay attached.
/// </summary>
public class 视图_攻城战_首页 : BaseViewModel<视图_攻城战_首页>
{
    /// <summary>
    /// One city row. The constructor copies the static fields from the city meta entry, and the
    /// network handlers fill the live fields (owner, status, award, timer) afterwards.
    /// </summary>
    public class CityItemViewModel : BindableObject
    {
        /// <summary>
        /// Meta.Id is the key the update handler and the click commands use to find and address
        /// this city.
        /// </summary>
        public CityObject Meta;
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
            }
        }

        private string _awardContent;

        public string AwardContent
        {
            get => _awardContent;
            set
            {
                SetProperty(ref _awardContent, value);
            }
        }

        private string _factionName;

        public string FactionName
        {
            get => _factionName;
            set
            {
                SetProperty(ref _factionName, value);
            }
        }

        private string _masterName;

        public string MasterName
        {
            get => _masterName;
            set
            {
                SetProperty(ref _masterName, value);
            }
        }

        private CityStatus _cityStatus;

        public CityStatus CityStatus
        {
            get => _cityStatus;
            set
            {
                SetProperty(ref _cityStatus, value);
            }
        }
        private CityCategoryTypeCode _category;

        public CityCategoryTypeCode Category
        {
            get => _category;
            set
            {
                SetProperty(ref _category, value);
            }
        }

        private string _cityAward;

        public string CityAward
        {
            get => _cityAward;
            set
            {
                SetProperty(ref _cityAward, value);
            }
        }

        /// <summary>
        /// Sets only the meta-derived fields. FactionName, MasterName, CityStatus, CityAward and
        /// the timer stay at their defaults until a handler writes them.
        /// </summary>
        public CityItemViewModel(CityObject meta)
        {
            this.Meta = meta;
            Name = meta.Name;
            Category = meta.Category;
            Sprite = meta.Icon;
            AwardContent = meta.AwardContent;
        }

        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set
            {
                SetProperty(ref _sprite, value);
            }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }

        private ICommand _getAwardCommand;

        public ICommand GetAwardCommand
        {
            get => _getAwardCommand;
            set
            {
                SetProperty(ref _getAwardCommand, value);
            }
        }

        private bool _isMaster;

        public bool IsMaster
        {
            get => _isMaster;
            set
            {
                SetProperty(ref _isMaster, value);
            }
        }

        /// <summary>
        /// Raw seconds behind StaySecond. The CountDown coroutine increments it locally, and server
        /// replies overwrite it. At 86400 or more it is frozen and shown as "24:00:00".
        /// </summary>
        public int StaySecondValue;
        private string _staySecond;

        public String StaySecond
        {
            get => _staySecond;
            set
            {
                SetProperty(ref _staySecond, value);
            }
        }
    }

    /// <summary>
    /// One official post, either filled or empty. The same class serves the king slot, both
    /// position lists, the past-king list and the post currently being assigned.
    /// </summary>
    public class OfficialPositionViewModel : BindableObject
    {
        /// <summary>
        /// Entity.PlayerId and Entity.PositionId are read later by OnClickAssign and 确认分配官职, so
        /// Setup must have run before either is used.
        /// </summary>
        public PlayerOfficialPositionItemEntity Entity;
        public OfficialPositionObject Meta;
        
        private string _sprite;
        public string Sprite
        {
            get => _sprite;
            set
            {
                SetProperty(ref _sprite, value);
            }
        }
        
        private string _modelName;

        public string ModelName
        {
            get => _modelName;
            set
            {
                SetProperty(ref _modelName, value);
            }
        }
        
        private string _playerName;

        public string PlayerName
        {
            get => _playerName;
            set
            {
                SetProperty(ref _playerName, value);
            }
        }
        
        
        private string _positionName;

        public string PositionName
        {
            get => _positionName;
            set
            {
                SetProperty(ref _positionName, value);
            }
        }
        
        private string _positionDesc;

        public string PositionDesc
        {
            get => _positionDesc;
            set
            {
                SetProperty(ref _positionDesc, value);
            }
        }
        
        
        private int _battleId;

        public int BattleId
        {
            get => _battleId;
            set
            {
                SetProperty(ref _battleId, value);
            }
        }
    
        private int _level;

        public int Level
        {
            get => _level;
            set
            {
                SetProperty(ref _level, value);
            }
        }
        private long _power;

        public long Power
        {
            get => _power;
            set
            {
                SetProperty(ref _power, value);
            }
        }
        
        private string _factionName;

        public string FactionName
        {
            get => _factionName;
            set
            {
                SetProperty(ref _factionName, value);
            }
        }

        /// <summary>
        /// IsAssigned is true when the entity's PlayerId is not ObjectId.Empty. Only assigned posts
        /// write the player fields. On a reused instance such as KingVm or SelectedPosition, values
        /// from an earlier Setup therefore stay in place when the new post is empty. If the model
        /// id is missing from the ModelObject table, it logs and returns after IsAssigned is
        /// already true, so the name and power fields keep their earlier values.
        /// </summary>
        public void Setup(PlayerOfficialPositionItemEntity entity, OfficialPositionObject meta)
        {
            Entity = entity;
            IsAssigned = entity.PlayerId != ObjectId.Empty;
            Meta = meta;
            PositionName = Meta.Name;
            PositionDesc = meta.Desc;
            
            if (IsAssigned)
            {
                var model =
                    MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == entity.ModelId);
                if (model == null)
                {
                    Debug.LogErrorFormat("模型不存在:" + entity.ModelId);
                    return;
                }

                Sprite = model.IconPrefab;
                ModelName = model.Name;
                PlayerName = entity.PlayerName;
                FactionName = entity.FactionName;
                Level = entity.Level;
                Power = entity.Power;
            }
        }

        private bool _isAssigned;

        public bool IsAssigned
        {
            get => _isAssigned;
            set
            {
                SetProperty(ref _isAssigned, value);
            }
        }
        
        private ICommand _assignCommand;

        public ICommand AssignCommand
        {
            get => _assignCommand;
            set
            {
                SetProperty(ref _assignCommand, value);
            }
        }
    }

    /// <summary>
    /// A candidate player for an official post. Selected is kept exclusive by OnClickPlayer.
    /// </summary>
    public class PlayerBaseViewModel : BindableObject
    {
        public ObjectId PlayerId;
        private string _factionName;

        public string FactionName
        {
            get => _factionName;
            set
            {
                SetProperty(ref _factionName, value);
            }
        }
        
        private string _playerName;

        public string PlayerName
        {
            get => _playerName;
            set
            {
                SetProperty(ref _playerName, value);
            }
        }
        
        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set
            {
                SetProperty(ref _sprite, value);
            }
        }
        
        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }
        
        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected, value);
            }
        }
    }
    
    /// <summary>
    /// CityList is rebuilt by On攻城战_城池列表, edited in place by the update handler, and read every
    /// second by CountDown.
    /// </summary>
    public ObservableList<CityItemViewModel> CityList { get;} = new ObservableList<CityItemViewModel>();
    public ObservableList<OfficialPositionViewModel> PositiveOfficialPositionList { get; set; } = new ObservableList<OfficialPositionViewModel>();
    public ObservableList<OfficialPositionViewModel> NegativeOfficialPositionList { get; set; } = new ObservableList<OfficialPositionViewModel>();
    public ObservableList<OfficialPositionViewModel> KingList { get; set; } = new ObservableList<OfficialPositionViewModel>();
    public ObservableList<PlayerBaseViewModel> PlayerList { get; set; } = new ObservableList<PlayerBaseViewModel>();
    /// <summary>
    /// KingVm is filled in place by On攻城战_王城信息. OnClickAssign compares its PlayerId with the local
    /// hero to decide whether assignment is allowed.
    /// </summary>
    public OfficialPositionViewModel KingVm { get; set; } = new OfficialPositionViewModel();
    /// <summary>
    /// Written by OnClickAssign through Setup, and read by 确认分配官职 for the position id to send.
    /// </summary>
    public OfficialPositionViewModel SelectedPosition { get; set; } = new OfficialPositionViewModel();
    
    /// <summary>
    /// Each handler registered here is removed in OnDisable with the same delegate. Any new
    /// sub-event must be added to both methods so the view does not keep receiving events while it
    /// is disabled.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_城池列表, On攻城战_城池列表);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_城池列表_更新, On攻城战_城池列表_更新);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_王城信息, On攻城战_王城信息);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_历届国王, On攻城战_历届国王);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_分配官职_人员列表, On攻城战_分配官职_人员列表);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_领取奖励, On攻城战_领取奖励);
    }
    
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_城池列表, On攻城战_城池列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_城池列表_更新, On攻城战_城池列表_更新);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_王城信息, On攻城战_王城信息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_历届国王, On攻城战_历届国王);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_分配官职_人员列表, On攻城战_分配官职_人员列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_领取奖励, On攻城战_领取奖励);
    }

    /// <summary>
    /// These four only show a bubble message with the direction's name. No paging or scrolling
    /// happens here.
    /// </summary>
    public void 向上滑动()
    {
        视图_冒泡消息.ShowMessage("向上滑动");
    }

    public void 向下滑动()
    {
        视图_冒泡消息.ShowMessage("向下滑动");
    }
    
    public void 向左滑动()
    {
        视图_冒泡消息.ShowMessage("向左滑动");
    }
    
    public void 向右滑动()
    {
        视图_冒泡消息.ShowMessage("向右滑动");
    }

    /// <summary>
    /// After an award reply, the current tab is requested again so the rows show the new state.
    /// </summary>
    private void On攻城战_领取奖励(EventData response)
    {
        ClickPageTab(PageTab.ToString());
    }
    
    public void 查看排名()
    {
        视图_排行榜.Show(视图_排行榜.RankTypeCode.帮战积分榜);
    }
    
    /// <summary>
    /// Updates one existing city row in place. It returns silently when the city id is not in the
    /// CityObject table or is not in the current CityList. The row keeps the click commands it was
    /// given when the list was built.
    /// </summary>
    private void On攻城战_城池列表_更新(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters,1, out short cityId); // 城池ID
        GameUtils.TryReadDic(response.Parameters,2, out CityStatus state); // 当前状态
        GameUtils.TryReadDic(response.Parameters,3, out short 城池驻留时间);
        GameUtils.TryReadDic(response.Parameters,4, out string 城池奖励);
        GameUtils.TryReadDic(response.Parameters,5, out string 城池帮派旗帜);
        GameUtils.TryReadDic(response.Parameters,6, out short 当前类型);
        GameUtils.TryReadDic(response.Parameters,7, out string 上一城池帮派旗帜);
        GameUtils.TryReadDic(response.Parameters,8, out short 上一城池类型);
        GameUtils.TryReadDic(response.Parameters,9, out string 城池帮派名称);
        GameUtils.TryReadDic(response.Parameters,10, out ObjectId 城池城主PlayerId);
        GameUtils.TryReadDic(response.Parameters,11, out string 城池城主昵称);
        GameUtils.TryReadDic(response.Parameters,12, out int 城池驻留时间秒);

        var meat = MetaTable<CityObject>.ItemList.FirstOrDefault(p => p.Id == cityId);
        if (meat == null)
        {
            return;
        }

        var vm = CityList.FirstOrDefault(p => p.Meta.Id == cityId);
        if (vm == null)
        {
            return;
        }

        // The stay time is capped at one day. For example, 3725 seconds becomes "01:02:05", while
        // 90000 becomes "24:00:00". The hh field of a TimeSpan only runs up to 23, which is why
        // the cap uses a literal string.
        if (城池驻留时间秒 < 86400)
        {
            var timeSpan = TimeSpan.FromSeconds(城池驻留时间秒);
            vm.StaySecond = timeSpan.ToString("hh\\:mm\\:ss");
        }
        else
        {
            vm.StaySecond = "24:00:00";
        }
            
        vm.StaySecondValue = 城池驻留时间秒;
        vm.CityAward = 城池奖励;
        // An empty or missing faction name means no faction holds the city, so the placeholder
        // text is shown.
        vm.FactionName = string.IsNullOrEmpty(城池帮派名称) ? "无人占领" : 城池帮派名称;
        vm.CityStatus = state;
        vm.MasterName = 城池城主昵称;
        // IsMaster marks rows whose master is the local hero. An ObjectId missing from the reply
        // keeps its default and is compared as such.
        vm.IsMaster = 城池城主PlayerId == HeroManager.Id;
        
        Debug.LogFormat("On攻城战_城池列表_更新 for {0},{1}", meat.Name, vm.CityStatus);

    }

    /// <summary>
    /// Looks up the activity by its exact name. If no entry has that name, nothing is sent.
    /// </summary>
    public void 领取帮战奖励()
    {
        var module = MetaTable<ActivityObject>.ItemList.FirstOrDefault(p=>p.Name == "帮派攻城战");
        if (module != null)
        {
            NetworkFactory.InvokeActivityMenu( module.Id, 188);
        }
    }
    
    /// <summary>
    /// Rebuilds CityList from scratch for the requested region. Entries whose city id is not in the
    /// CityObject table are skipped, so the list can be shorter than the reply.
    /// </summary>
    private void On攻城战_城池列表(EventData response)
    {
        Debug.LogFormat("On攻城战_城池列表");
        
        CityList.Clear();
        
        // Each element of the reply list is expected to be a byte-keyed dictionary with the same
        // keys (1 to 12) as the single-city update event.
        GameUtils.TryReadDic(response.Parameters,1, out IList list);
        foreach (Dictionary<byte,object> dic in list)
        {
            GameUtils.TryReadDic(dic,1, out short cityId); // 城池ID
            GameUtils.TryReadDic(dic,2, out CityStatus state);
            GameUtils.TryReadDic(dic,3, out short 城池驻留时间);
            GameUtils.TryReadDic(dic,4, out string 城池奖励);
            GameUtils.TryReadDic(dic,5, out string 城池帮派旗帜);
            GameUtils.TryReadDic(dic,6, out short 当前类型);
            GameUtils.TryReadDic(dic,7, out string 上一城池帮派旗帜);
            GameUtils.TryReadDic(dic,8, out short 上一城池类型);
            GameUtils.TryReadDic(dic,9, out string 城池帮主帮派名称);
            GameUtils.TryReadDic(dic,10, out ObjectId 城池城主PlayerId);
            GameUtils.TryReadDic(dic,11, out string 城池城主昵称);
            GameUtils.TryReadDic(dic,12, out int 城池驻留时间秒);
        
            CityObject cityObject = MetaTable<CityObject>.ItemList.FirstOrDefault(p => p.Id == cityId);
            if (cityObject != null)
            {
                var vm = new CityItemViewModel(cityObject);
                vm.CityAward = 城池奖励;
                vm.FactionName = string.IsNullOrEmpty(城池帮主帮派名称) ? "无人占领" : 城池帮主帮派名称;
                vm.MasterName = 城池城主昵称;
                vm.CityStatus = state;
                vm.IsMaster = 城池城主PlayerId == HeroManager.Id;
                
                // Uses the same one-day cap and format as the update handler and CountDown, so all
                // three paths display the timer the same way.
                if (城池驻留时间秒 < 86400)
                {
                    var timeSpan = TimeSpan.FromSeconds(城池驻留时间秒);
                    vm.StaySecond = timeSpan.ToString("hh\\:mm\\:ss");
                }
                else
                {
                    vm.StaySecond = "24:00:00";
                }
                
                vm.StaySecondValue = 城池驻留时间秒;
                
                // The vm is declared inside the loop, so each lambda captures its own row, and a
                // click acts on the city it belongs to.
                vm.ClickCommand = new DelegateCommand(() =>
                {
                    OnClickCityItem(vm);
                });
                
                vm.GetAwardCommand = new DelegateCommand(() =>
                {
                    OnClickGetAward(vm);
                });
                
                CityList.Add(vm);
            }
        }
    }

    /// <summary>
    /// Sends only the city id. The reply arrives as 攻城战_领取奖励, and that handler refreshes the
    /// current tab.
    /// </summary>
    private void OnClickGetAward(CityItemViewModel vm)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_领取奖励, vm.Meta.Id);
    }

    private void OnClickCityItem(CityItemViewModel vm)
    {
        视图_攻城战_城池详情.Show(vm.Meta.Id);
    }
    
    
    /// <summary>
    /// ClickPageTab maps each member to the request it sends. The enum value is not the byte sent
    /// to the server: for example, 凉州 is 1 here but sends 4, and 扬州 is 2 but sends 1.
    /// </summary>
    public enum CityPageTab : byte
    {
        王城 = 0,
        凉州 = 1,
        扬州 = 2,
        益州 = 3,
        冀州 = 4,
        我的地盘 = 5,
        历届国王 = 6,
        分配官职_帮派成员列表 = 7,
        分配官职_全服前50 = 8,
    }
    
    /// <summary>
    /// The default is 王城, so the first show requests the royal-city information.
    /// </summary>
    private CityPageTab _pageTab = CityPageTab.王城;

    public CityPageTab PageTab
    {
        get => _pageTab;
        set
        {
            SetProperty(ref _pageTab, value);
        }
    }
    
    private PlayerBaseViewModel _selectedPlayer;
    private bool _hasTargetPlayer;

    /// <summary>
    /// 点击页签
    /// </summary>
    public void ClickPageTab(string tabName)
    {
        // Any string Enum.TryParse cannot match falls back to 王城. A numeric string such as "3"
        // also parses, and selects 益州.
        if(!Enum.TryParse( tabName,out CityPageTab pageTab))
        {
            PageTab = CityPageTab.王城;
        }
        else
        {
            PageTab = pageTab;
        }

        // The four region tabs use the same city-list request with different bytes. The other tabs
        // each send their own operation code, and the member-list tabs pass 0 or 1 to choose which
        // list.
        if (PageTab == CityPageTab.凉州)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_城池列表, (byte)4);
        }
        else if (PageTab == CityPageTab.冀州)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_城池列表, (byte)3);
        }
        else if (PageTab == CityPageTab.扬州)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_城池列表, (byte)1);
        }
        else if (PageTab == CityPageTab.益州)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_城池列表, (byte)2);
        }
        else if (PageTab == CityPageTab.我的地盘)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_城池列表_更新);
        }
        else if (PageTab == CityPageTab.王城)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_王城信息); 
        }
        else if (PageTab == CityPageTab.分配官职_帮派成员列表)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_分配官职_人员列表, (byte)0);
        }
        else if (PageTab == CityPageTab.分配官职_全服前50)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_分配官职_人员列表, (byte)1);
        }
        else if (PageTab == CityPageTab.历届国王)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_历届国王);
        }
    }

    /// <summary>
    /// Starts the stay-timer coroutine once, on the FixedUpdate segment. It is separate from
    /// OnShowStart, which refreshes data on every show.
    /// </summary>
    protected override void OnStart()
    {
        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
    }

    /// <summary>
    /// Every second, it moves each held city's timer on by one second. A city without a master name
    /// is reset to 0. A city already at 86400 is skipped, so it stays at "24:00:00" until the
    /// server sends a new value.
    /// </summary>
    private IEnumerator<float> CountDown()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1f);
            // Works on an array copy of CityList, so the loop runs over a fixed set of rows even
            // if a handler rebuilds the list.
            var tempList = CityList.ToArray();
            foreach (var vm in tempList)
            {
                if (vm.StaySecondValue < 86400) // 如果不到24小时
                {
                    if (!string.IsNullOrEmpty(vm.MasterName)) // 如果有城主占领
                    {
                        // Example: 86399 with a master becomes 86400, is shown as "24:00:00", and
                        // is not touched again on later ticks.
                        vm.StaySecondValue += 1;
                    }
                    else
                    {
                        vm.StaySecondValue = 0;
                    }

                    if (vm.StaySecondValue < 86400)
                    {
                        var timeSpan = TimeSpan.FromSeconds(vm.StaySecondValue);
                        vm.StaySecond = timeSpan.ToString("hh\\:mm\\:ss");
                    }
                    else
                    {
                        vm.StaySecond = "24:00:00";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requests the data for whichever tab was last selected, so reopening the view returns to the
    /// same tab.
    /// </summary>
    protected override void OnShowStart()
    {
        ClickPageTab(PageTab.ToString());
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
    
    
    /// <summary>
    /// Set to false whenever a new player list arrives, and true once a player is clicked. The view
    /// binds to it to allow confirmation.
    /// </summary>
    public bool HasTargetPlayer
    {
        get => _hasTargetPlayer;
        set
        {
            SetProperty(ref _hasTargetPlayer, value);
        }
    }

    /// <summary>
    /// Replaces PlayerList with the players in the reply. Players whose ModelId is not in the
    /// ModelObject table are logged and left out.
    /// </summary>
    private void On攻城战_分配官职_人员列表(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters,1, out IList list); // PlayerBaseInfo[]
        
        Debug.LogFormat("On攻城战_分配官职_人员列表 : " + list.Count);
        
        HasTargetPlayer = false;
        PlayerList.Clear();
        foreach (Dictionary<byte,object> dic in list)
        {
            PlayerBaseInfo player = new PlayerBaseInfo();
            NetworkDataContract<PlayerBaseInfo>.Deserialize(dic, player);
            var model = MetaTable<ModelObject>.ItemList
                .FirstOrDefault(p => p.Id == player.ModelId);
            
            if (model == null)
            {
                Debug.LogErrorFormat("未找到模型:" + player.ModelId);
                continue;
            }

            var vm = new PlayerBaseViewModel()
            {
                Sprite = model.IconPrefab,
                FactionName = player.FactionName,
                PlayerId = player.PlayerId,
                PlayerName = player.PlayerName
            };
            
            vm.ClickCommand = new DelegateCommand(() =>
            {
                OnClickPlayer(vm);
            });
            
            PlayerList.Add(vm);
        }
    }
    
    /// <summary>
    /// Clears Selected on every row, then sets it on the clicked one, so at most one row is marked.
    /// It also records the row for 确认分配官职.
    /// </summary>
    private void OnClickPlayer(PlayerBaseViewModel vm)
    {
        _selectedPlayer = vm;
        foreach (var item in PlayerList)
        {
            item.Selected = false;
        }
        _selectedPlayer.Selected = true;
        HasTargetPlayer = true;
    }

    /// <summary>
    /// Sends the chosen player's id with the position id taken from SelectedPosition. Nothing is
    /// sent until a player has been clicked.
    /// </summary>
    public void 确认分配官职()
    {
        if (_selectedPlayer != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_分配官职, _selectedPlayer.PlayerId,
                SelectedPosition.Entity.PositionId);
        }
    }
    
    public void 领取工资()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_分配官职_领取工资);
    }

    /// <summary>
    /// Sorts the royal-city posts by their meta type. 国王 is written into the shared KingVm, 正职
    /// posts go to the positive list and 副职 posts to the negative list, and a post of any other
    /// type is ignored. Unknown position ids are logged and skipped.
    /// </summary>
    private void On攻城战_王城信息(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList list); // PlayerOfficialPositionItemEntity[]
        PositiveOfficialPositionList.Clear();
        NegativeOfficialPositionList.Clear();
        Debug.LogFormat("On攻城战_王城信息 : " + list.Count);
        foreach (Dictionary<byte,object> item in list)
        {
            PlayerOfficialPositionItemEntity entity = new PlayerOfficialPositionItemEntity();
            NetworkDataContract<PlayerOfficialPositionItemEntity>.Deserialize(item, entity);
            var position =
                MetaTable<OfficialPositionObject>.ItemList.FirstOrDefault(p => p.Id == entity.PositionId);
            if (position == null)
            {
                Debug.LogErrorFormat("未找到职位信息 : " + entity.PositionId);
                continue;
            }
          
            if (position.Type == OfficialPositionType.国王)
            {
                // KingVm is set up in place rather than replaced, so bindings to it stay valid. If
                // the reply has no king entry, it keeps its previous content.
                KingVm.Setup(entity, position);
            }
            
            if (position.Type == OfficialPositionType.正职)
            {
                var vm = new OfficialPositionViewModel();
                vm.Setup(entity, position);
                vm.AssignCommand = new DelegateCommand(
                    () =>
                    {
                        OnClickAssign(vm);
                    });
                
                PositiveOfficialPositionList.Add(vm);
            }

            if (position.Type == OfficialPositionType.副职)
            {
                var vm = new OfficialPositionViewModel();
                vm.Setup(entity, position);
                vm.AssignCommand = new DelegateCommand(
                    () =>
                    {
                        OnClickAssign(vm);
                    });
                NegativeOfficialPositionList.Add(vm);
            }
        }
    }

    /// <summary>
    /// Rebuilds KingList from the reply. Entries whose position id is not in the meta table are
    /// dropped without logging. These rows get no AssignCommand.
    /// </summary>
    private void On攻城战_历届国王(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters,1, out IList list); // PlayerOfficialPositionItemEntity[]
        
        Debug.LogFormat("--- On攻城战_历届国王 " + list.Count);
        KingList.Clear();
        
        foreach (Dictionary<byte,object> dic in list)
        {
            PlayerOfficialPositionItemEntity entity = new PlayerOfficialPositionItemEntity();
            NetworkDataContract<PlayerOfficialPositionItemEntity>.Deserialize(dic, entity);
            var position =
                MetaTable<OfficialPositionObject>.ItemList.FirstOrDefault(p => p.Id == entity.PositionId);

            if (position != null)
            {
                var item = new OfficialPositionViewModel();
                item.Setup(entity, position);
                KingList.Add(item);
            }
        }
    }

    /// <summary>
    /// Only the player in KingVm may assign. Otherwise a message is shown and nothing changes. The
    /// chosen post is copied into the shared SelectedPosition, and the view then switches to the
    /// member-list tab, which requests the candidate players.
    /// </summary>
    private void OnClickAssign(OfficialPositionViewModel vm)
    {
        if (KingVm.Entity.PlayerId != HeroManager.Id)
        {
            视图_冒泡消息.ShowMessage("只有国王才能分配官职");
            return;
        }
        
        SelectedPosition.Setup(vm.Entity, vm.Meta);
        ClickPageTab(CityPageTab.分配官职_帮派成员列表.ToString());
    }
}
