/*
 * A march setup panel that stays open until the player sends or cancels a march. While the
 * component is enabled it listens for two network sub-events. The setup event fills the target
 * land, the remaining time, a list of selectable generals and the soldier slider range, then shows
 * the view. The other event hides the view when its flag is set. The player toggles generals that
 * are not busy and moves the slider, which updates realSoldier through OnSoldierBarChanged. 出征
 * then sends the chosen ids, the stored target and formation action, and the soldier count, and
 * hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using Random = UnityEngine.Random;

public class 视图_SLG_出征设置 : BaseViewModel<视图_SLG_出征设置>
{
    /// <summary>
    /// Bindable row for one general. Rows built with Busy set get no ClickCommand, so the player
    /// cannot toggle them.
    /// </summary>
    public class SLGAnimalItemViewModel : BindableObject
    {
        /// <summary>
        /// A plain field that does not raise change notifications; it is the value sent in the
        /// march request.
        /// </summary>
        public ObjectId Id;

        private string _name;
        private ICommand _clickCommand;
        private int _level;
        private bool _selected;
        private string _sprite;
        private int _power;
        private bool _busy;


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

        public int Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value, "Level"); }
        }

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value, "Selected"); }
        }

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value, "Sprite"); }
        }

        public int Power
        {
            get { return _power; }
            set { SetProperty(ref _power, value, "Power"); }
        }

        public bool Busy
        {
            get { return _busy; }
            set { SetProperty(ref _busy, value, "Busy"); }
        }
    }

    public 视图_攻城战_SLG.LandVectorViewModel TargetLandVm { get; set; } = new 视图_攻城战_SLG.LandVectorViewModel();

    public ObservableList<SLGAnimalItemViewModel> AnimalList { get; set; } = new ObservableList<SLGAnimalItemViewModel>();

    /// <summary>
    /// Both fields keep what the last setup event delivered and are sent back unchanged by 出征, so
    /// 出征 needs a setup event to have arrived first.
    /// </summary>
    private LandVector targetLv;
    private FormationAction formationAction;

    /// <summary>
    /// OnDisable removes the same two handlers, so a hidden or disabled component stops reacting to
    /// network events.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_出征设置, OnSLG_出征设置);

        NetworkFactory.AddSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_出征设置, OnSLG_出征设置);

        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
    }

    private void OnSLG_城外信息(EventData response)
    {
        bool dataIsRuning;
        // Key 3 of this event is read as a bool; only a true value closes the panel.
        GameUtils.TryReadDic(response.Parameters, 3, out dataIsRuning);
        if (dataIsRuning)
        {
            View.Hide();
        }
    }

    private void OnSLG_出征设置(EventData response)
    {
        #region 队列相关的字段

        // Parameters are read by fixed byte keys: 1 target, 2 seconds, 3 formation action, 4
        // generals, 5 soldier cap, 7 castle name, 8 faction short name.
        GameUtils.TryReadDic(response.Parameters, 1, out targetLv);

        Int32 totalSecond;
        GameUtils.TryReadDic(response.Parameters, 2, out totalSecond);

        GameUtils.TryReadDic(response.Parameters, 3, out formationAction);

        #endregion

        #region 武将相关字段

        IList animalArray;
        GameUtils.TryReadDic(response.Parameters, 4, out animalArray);

        Int32 maxSoldier;
        GameUtils.TryReadDic(response.Parameters, 5, out maxSoldier);

        #endregion

        #region 地块信息的字段

        // 城池名称
        String castleName;
        GameUtils.TryReadDic(response.Parameters, 7, out castleName);

        // 联盟简称
        String factionShortName;
        GameUtils.TryReadDic(response.Parameters, 8, out factionShortName);

        #endregion

        #region 武将

        AnimalList.Clear();
        // The foreach casts each element to Dictionary<byte, object>, so an element of any other
        // type throws InvalidCastException partway through the rebuild.
        foreach (Dictionary<byte, object> item in animalArray)
        {
            AddAnimal(item);
        }

        // 设置士兵
        SoldierBarMin = 0;
        // The slider spans 0 to maxSoldier and starts full. realSoldier itself changes only when
        // OnSoldierBarChanged runs.
        SoldierBarMax = maxSoldier;
        SoldierBar = SoldierBarMax;

        #endregion

        #region 其它字段

        {
            TargetLandVm.Name = castleName;
            // Level and IsFriend are fixed values here, not read from the event.
            TargetLandVm.Level = 10;
            TargetLandVm.Lv = targetLv;
            TargetLandVm.IsFriend = true;
            TargetLandVm.FactionShortName = factionShortName;
        }
        // 剩余时间

        RemainTimeSpan = GameUtils.SecondFormat(totalSecond);

        #endregion

        View.Show();
    }

    public string RemainTimeSpan
    {
        get { return _remainTimeSpan; }
        set { SetProperty(ref  _remainTimeSpan, value, "RemainTimeSpan"); }
    }

    public void 出征()
    {
        List<ObjectId> animalValues = new List<ObjectId>();
        foreach (SLGAnimalItemViewModel item in AnimalList)
        {
            // Busy entries are left out even if they are marked Selected, so only free generals
            // are sent.
            if (item.Selected && !item.Busy)
            {
                animalValues.Add(item.Id);
            }
        }

        foreach (ObjectId item in animalValues)
        {
            Debug.LogFormat("武将:" + item);
        }

        Debug.LogFormat("士兵:" + realSoldier);

        // With nothing selected, a bubble message appears and the panel stays open without sending
        // anything.
        if (animalValues.Count <= 0)
        {
            视图_冒泡消息.ShowMessage("请至少选择一个武将");
            return;
        }

        ObjectId[] animals = animalValues.ToArray();

        // The payload is positional: target, formation action, id array, soldier count, and it
        // must stay in this order.
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_作出行军, new object[]
        {
            targetLv,
            formationAction,
            animals,
            realSoldier
        });

        View.Hide();
    }


    public void 点击目标坐标()
    {
    }

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
        // Map dragging is turned off while the panel is shown and turned back on in OnHideStart.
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

    private string _remainTimeSpan;

    private string _soldierSelected;

    public string SoldierSelected
    {
        get { return _soldierSelected; }
        set { SetProperty(ref _soldierSelected, value, "SoldierSelected"); }
    }

    #region 士兵数量设置栏

    private float _soldierBar;

    public float SoldierBar
    {
        get { return _soldierBar; }
        set { SetProperty(ref _soldierBar, value, "SoldierBar"); }
    }

    private Int32 _soldierBarMin;

    public Int32 SoldierBarMin
    {
        get { return _soldierBarMin; }
        set { SetProperty(ref  _soldierBarMin, value, "SoldierBarMin"); }
    }

    private Int32 _soldierBarMax;

    public Int32 SoldierBarMax
    {
        get { return _soldierBarMax; }
        set { SetProperty(ref _soldierBarMax, value, "SoldierBarMax"); }
    }

    private Int32 realSoldier;

    /// <summary>
    /// Bound slider callback. It truncates the value, so 37.8 gives 37 and, with a max of 100, the
    /// label "37/100".
    /// </summary>
    public void OnSoldierBarChanged(Single v)
    {
        realSoldier = (Int32) Math.Floor(v);
        SoldierSelected = realSoldier + "/" + SoldierBarMax;
    }

    #endregion


    /// <summary>
    /// Builds one row from keys 1–6 of a general's dictionary. If no AnimalObject row matches the
    /// type id, the entry is skipped and no row is added.
    /// </summary>
    private void AddAnimal(Dictionary<byte, object> dic)
    {
        // 仅对当前武将添加选中方法
        Int16 animalTypeId;
        ObjectId id;
        GameUtils.TryReadDic(dic, 1, out id);
        GameUtils.TryReadDic(dic, 2, out animalTypeId);

        Int32 power;
        GameUtils.TryReadDic(dic, 3, out power);

        string nickName;
        GameUtils.TryReadDic(dic, 4, out nickName);

        bool busy;
        GameUtils.TryReadDic(dic, 5, out busy);

        Int32 level;
        GameUtils.TryReadDic(dic, 6, out level);

        #region 异常处理

        // A linear search of the meta table by type id; the matching row supplies the icon prefab
        // name.
        AnimalObject meta = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == animalTypeId);
        if (meta == null)
            return;

        #endregion

        SLGAnimalItemViewModel vm = new SLGAnimalItemViewModel();

        vm.Id = id;
        vm.Name = nickName;
        vm.Power = power;
        vm.Busy = busy;
        vm.Level = level;

        vm.Sprite = meta.PrefabModel.IconPrefab;

        if (!vm.Busy)
        {
            vm.ClickCommand = new DelegateCommand(() =>
            {
                OnClickAnimal(vm);
            });
        }

        AnimalList.Add(vm);
    }

    /// <summary>
    /// Toggles selection. The Busy check repeats the rule already kept by leaving busy rows without
    /// a command.
    /// </summary>
    private void OnClickAnimal(SLGAnimalItemViewModel vm)
    {
        if (vm.Busy)
        {
            return;
        }
        vm.Selected = !vm.Selected;
    }
}
