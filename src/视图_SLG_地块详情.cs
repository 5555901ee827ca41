/*
 * A land detail panel with a live resource counter. The detail event deserializes a LandInfo,
 * rebuilds the action menu from a list of byte ids, copies the land fields into bound properties
 * and shows the view. While the panel is visible, an update event for the land currently shown
 * sends a new 查看地块 request, so a fresh detail event redraws it. A coroutine started in OnStart
 * runs 每秒更新频次 times per second. When the land has a master, it moves resources from remaining to
 * collected using the speed from the last detail event, which animates the numbers between server
 * messages. Clicking a menu entry sends its type along with the land coordinates and closes the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_SLG_地块详情 : BaseViewModel<视图_SLG_地块详情>
{
    /// <summary>
    /// Used both as the coroutine tick rate and as the divisor of the per-tick amount, so the two
    /// stay consistent. At 5, each tick is 0.2 s and adds a fifth of the per-second amount.
    /// </summary>
    public int 每秒更新频次 = 5;

    public class SLGMenuItemViewModel : BindableObject
    {
        public SLGMenuType MenuType;

        private string _name;
        private ICommand _clickCommand;
        private bool _showName;
        /// <summary>
        /// The default background, also set in AddMenu for entries that show their name.
        /// </summary>
        private string _sprite = "圆形深色背景";

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value, "Sprite"); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
        }

        public bool ShowName
        {
            get { return _showName; }
            set { SetProperty(ref _showName, value, "ShowName"); }
        }
    }

    public ObservableList<SLGMenuItemViewModel> MenuList { get; set; } = new ObservableList<SLGMenuItemViewModel>();

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_地块详情, OnSLG_地块详情);
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_地块更新, OnSLG_地块更新);
    }

    /// <summary>
    /// Updates that arrive while the panel is hidden are dropped. Otherwise only an update for the
    /// shown coordinates triggers a re-query, not a local patch.
    /// </summary>
    private void OnSLG_地块更新(EventData response)
    {
        // 如果当前没有界面，则忽略
        if (View.IsHidden)
            return;

        Dictionary<byte,object> landDic;
        GameUtils.TryReadDic(response.Parameters, 1, out landDic);

        LandInfo landInfo = new LandInfo();
        NetworkDataContract<LandInfo>.Deserialize(landDic, landInfo);

        // 如果是一个地方，那么刷新菜单
        if (landInfo.Lv == this.Lv)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.查看地块, this.Lv);
        }
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_地块详情, OnSLG_地块详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_地块更新, OnSLG_地块更新);
    }

    private void OnSLG_地块详情(EventData response)
    {
        Dictionary<byte, object> LandDic;
        GameUtils.TryReadDic(response.Parameters, 1, out LandDic);

        LandInfo landInfo = new LandInfo();
        NetworkDataContract<LandInfo>.Deserialize(LandDic, landInfo);

        IList menus;
        GameUtils.TryReadDic(response.Parameters, 2, out menus);

        Int32 second;
        GameUtils.TryReadDic(response.Parameters, 3, out second);


        // 刷新菜单
        MenuList.Clear();
        // Each element is unboxed to byte, so a boxed value of another numeric type throws
        // InvalidCastException.
        foreach (byte id in menus)
        {
            AddMenu(id);
        }

        // 刷新相关
        UpdateLandInfo(landInfo, second);

        // 显示面板
        View.Show();
    }

    /// <summary>
    /// Copies the server snapshot into the counters used by CountDown.
    /// </summary>
    private void UpdateLandInfo(LandInfo landInfo, Int32 second)
    {
        // Reset here and refilled from _totalCollected on the next tick, so the collected figure
        // briefly shows 0.
        CollectedAmount = 0;
        MasterName = landInfo.MasterName;
        ResourceType = landInfo.ResourceType;
        MasterId = landInfo.MasterId;
        // An all-default MasterId means no master, and CountDown then leaves the amounts
        // unchanged.
        HasMaster = MasterId != default(ObjectId);
        ResourceLevel = landInfo.Level;
        {
            _baseSpeed = landInfo.BaseSpeed;
            _extraSpeed = landInfo.ExtraSpeed;
            _totalRemain = landInfo.TotalRemain;
            RemainAmount = (int)_totalRemain;
            _totalCollected = landInfo.TotalCollected;

            _totalSpeed = _baseSpeed + _extraSpeed;
            // Treats the total speed as an hourly rate. For example, 3000 + 600 = 3600 gives 1 per
            // second and 0.2 per tick at 5 ticks per second. The cast to Single keeps the
            // fraction.
            _addedAmount = (Single)_totalSpeed / 60 / 60 / 每秒更新频次;
        }
        Lv = landInfo.Lv;
        DistanceInfo = GameUtils.SecondFormat(second);
        ShortName = landInfo.FactionShortName;
    }

    private Int32 _baseSpeed;
    private Int32 _extraSpeed;
    private Int32 _totalSpeed;

    private Single _totalRemain;
    private Single _totalCollected;
    private Single _addedAmount;

    protected override void OnStart()
    {
        // Started once and never stopped here, so it keeps running while the panel is hidden, in
        // the FixedUpdate segment.
        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
    }

    protected override void OnShowStart()
    {
        视图_攻城战_SLG.EnableDrag = false;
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

    private IEnumerator<float> CountDown()
    {
       
        while (true)
        {
            // 等待下一次更新
            yield return Timing.WaitForSeconds(1f/每秒更新频次);
            // 逻辑更新
            if (HasMaster)
            {
                // Once the remainder reaches 0 or below, the display shows 0 and collected stops
                // growing. The integer casts truncate the fractional amounts.
                if (_totalRemain > 0)
                {
                    _totalRemain -= _addedAmount;
                    _totalCollected += _addedAmount;
                    // 刷新界面
                    RemainAmount = (int)_totalRemain;
                    CollectedAmount = (int)_totalCollected;
                }
                else
                {
                    RemainAmount = 0;
                    CollectedAmount = (int)_totalCollected;
                }
            }
        }
    }

    private string _distanceInfo;

    public string DistanceInfo
    {
        get { return _distanceInfo; }
        set { SetProperty(ref _distanceInfo, value, "DistanceInfo"); }
    }

    private Int32 _remainAmount;

    public Int32 RemainAmount
    {
        get { return _remainAmount; }
        set { SetProperty(ref _remainAmount, value, "RemainAmount"); }
    }

    private Int32 _collectedAmount;

    public Int32 CollectedAmount
    {
        get { return _collectedAmount; }
        set { SetProperty(ref _collectedAmount, value, "CollectedAmount"); }
    }

    private String _sprite;

    public String Sprite
    {
        get { return _sprite; }
        set { SetProperty(ref _sprite, value, "Sprite"); }
    }

    private SLGResourceType _resourceType;

    public SLGResourceType ResourceType
    {
        get { return _resourceType; }
        set { SetProperty(ref _resourceType, value, "ResourceType"); }
    }

    private byte _resourceLevel;

    public byte ResourceLevel
    {
        get { return _resourceLevel; }
        set { SetProperty(ref  _resourceLevel, value, "ResourceLevel"); }
    }

    private string _masterName;

    public string MasterName
    {
        get { return _masterName; }
        set { SetProperty(ref _masterName, value, "MasterName"); }
    }

    private ObjectId _masterId;

    public ObjectId MasterId
    {
        get { return _masterId; }
        set { SetProperty(ref _masterId, value, "MasterId"); }
    }

    private bool _hasMaster;

    public bool HasMaster
    {
        get { return _hasMaster; }
        set { SetProperty(ref _hasMaster, value, "HasMaster"); }
    }

    private string _shortName;

    public string ShortName
    {
        get { return _shortName; }
        set { SetProperty(ref _shortName, value, "ShortName"); }
    }

    private LandVector _lv;

    public LandVector Lv
    {
        get { return _lv; }
        set { SetProperty(ref _lv, value, "Lv"); }
    }



    /// <summary>
    /// Name and sprite come from the enum's ToString. Ids 0–3 show only an icon named after the
    /// type; higher ids show the name on the default round background.
    /// </summary>
    private void AddMenu(byte menuId)
    {
        SLGMenuType type = (SLGMenuType) menuId;
        SLGMenuItemViewModel vm = new SLGMenuItemViewModel
        {
            Sprite = type.ToString(),
            Name = type.ToString(),
        };
        vm.ClickCommand = new DelegateCommand(() => OnClickMenu(vm));
        vm.MenuType = type;

        if (menuId <= 3)
        {
            vm.ShowName = false;
            vm.Sprite = type.ToString();
            Debug.LogFormat("vm.Sprite is " + vm.Sprite);
        }
        else
        {
            vm.ShowName = true;
            vm.Sprite = "圆形深色背景";
            Debug.LogFormat("vm.Sprite is 圆形深色背景");
        }

        MenuList.Add(vm);
    }

    /// <summary>
    /// Sends the land coordinates and the menu type as a byte, then hides the panel.
    /// </summary>
    private void OnClickMenu(SLGMenuItemViewModel vm)
    {
        Debug.LogFormat("你点击了SLG菜单:" + vm.Name);
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG开放菜单, new object[] { Lv, (Byte)vm.MenuType });

        View.Hide();
    }
}
