/*
 * Drives the equipment upgrade screen. OnStart creates one row per EquipmentPartTypeCode value.
 * Each show preselects the part stored in UiState and requests the equipment list. The list reply
 * fills each row's meta by part and level, then clicks the selected row again. Clicking a row
 * makes it the only selected one, stores its meta in UiState, fills the current and next-level
 * panels through SetMeta, and requests that part's upgrade requirements. The requirement reply
 * sets the gold target, the gold colour and the required item rows, and the upgrade methods send
 * the selected part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.视图;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_角色装备升级 : BaseViewModel<视图_角色装备升级>
{
    private string _modelName;

    public string ModelName
    {
        get { return _modelName; }
        set
        {
            this.SetProperty(ref _modelName, value, "ModelName");
        }
    }

    private void OnEnable()
    {
        // Registered only while enabled and removed in OnDisable with the same handlers.
        NetworkFactory.AddSubEventListener(SubEventCode.玩家_装备列表返回, 角色_装备_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.玩家_当前装备升级需求返回, 角色_装备_升级需求);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.玩家_装备列表返回, 角色_装备_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.玩家_当前装备升级需求返回, 角色_装备_升级需求);
    }
    
    /// <summary>
    /// Key 1 is the gold held, key 2 the gold needed and key 3 the list of PropRequirementItem. The
    /// colour is green when held is at least needed: 500 against 300 is green, 200 against 300 is
    /// red.
    /// </summary>
    private void 角色_装备_升级需求(EventData response)
    {
        int realGold;
        response.Parameters.TryReadDic(1, out realGold);
        int targetGold;
        response.Parameters.TryReadDic(2, out targetGold);
        IList props;
        response.Parameters.TryReadDic(3, out props);

        Debug.LogFormat("real={0},target={1},props={2}",realGold,targetGold,props.Count);
        
        TargetGold = targetGold;
        if (realGold >= TargetGold)
        {
            GoldColor = Color.green;
        }
        else
        {
            GoldColor = Color.red;
        }

        // Rebuilt from scratch on each reply. A requirement whose PropTypeId has no PropObject row
        // is dropped without a log.
        PropList.Clear();
        foreach (var o in props)
        {
            // The direct cast requires every element to already be a PropRequirementItem; any
            // other type throws InvalidCastException.
            PropRequirementItem item = (PropRequirementItem) o;
            var propMeta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == item.PropTypeId);
            if (propMeta != null)
            {
                var vm = new PropItemViewModel(propMeta, item.RealAmount, item.RequirementAmount);
                PropList.Add(vm);
            }
        }
    }

    
    /// <summary>
    /// In each entry, key 1 is the part and key 2 the level. The meta row is chosen by both, and
    /// entries for parts with no row in EquipmentList are skipped.
    /// </summary>
    private void 角色_装备_列表(EventData response)
    {
        IList list;
        response.Parameters.TryReadDic(1, out list);
        foreach (Dictionary<byte, object> i in list)
        {
            EquipmentPartTypeCode part;
            i.TryReadDic(1, out part);
            byte level;
            i.TryReadDic(2, out level);
            short propTypeId;
            i.TryReadDic(3, out propTypeId);
            short materialTypeId;
            i.TryReadDic(4, out materialTypeId);

            var vm = EquipmentList.FirstOrDefault(p => p.Part == part);
            if (vm != null)
            {
                var meta = MetaTable<EquipmentObject>.ItemList
                    .FirstOrDefault(p => p.Part == vm.Part && p.Level == level);
                vm.SetBaseMeta(meta);
            }
        }


        // Clicking the selected row again after the metas are refreshed reruns SetMeta and
        // re-requests requirements. This completes the selection that OnShowStart only marked when
        // the row had no meta yet.
        EquipmentItemViewModel selectedItem = EquipmentList.FirstOrDefault(p => p.Selected);
        if (selectedItem != null)
        {
            OnClickEquipment(selectedItem);
        }
    }

    private int _id;
    public int Id
    {
        get { return _id; }
        set
        {
            this.SetProperty(ref _id, value, "Id");
        }
    }

    private int _targetGold;
    public int TargetGold
    {
        get { return _targetGold; }
        set
        {
            this.SetProperty(ref _targetGold, value, "TargetGold");
        }
    }

    private Color _goldColor;
    public Color GoldColor
    {
        get { return _goldColor; }
        set
        {
            this.SetProperty(ref _goldColor, value, "GoldColor");
        }
    }

    /// <summary>
    /// One stat line, a gain name with its value, used by both the current and next-level gain
    /// lists.
    /// </summary>
    public class GainItemViewModel : BindableObject
    {
        private string _name;
        
        public GainItemViewModel(string name, int v)
        {
            Name = name;
            GainValue = v;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                this.SetProperty(ref _name, value, "Name");
            }
        }

        private int _gainValue;
        public int GainValue
        {
            get { return _gainValue; }
            set
            {
                this.SetProperty(ref _gainValue, value, "GainValue");
            }
        }
    }

    /// <summary>
    /// One row per enum value, in Enum.GetValues order; each click lambda captures its own vm. The
    /// two detail commands are also created once here.
    /// </summary>
    protected override void OnStart()
    {
        EquipmentList.Clear();
        foreach (var part in Enum.GetValues(typeof(EquipmentPartTypeCode)))
        {
            var vm = new EquipmentItemViewModel((EquipmentPartTypeCode) part);
            vm.ClickCommand = new DelegateCommand(() => OnClickEquipment(vm));
            EquipmentList.Add(vm);
        }
        
        ClickEquipmentMeta = new DelegateCommand(ClickCurrent);
        ClickNextEquipmentMeta = new DelegateCommand(ClickNext);
    }

    private bool _selected;
    public bool Selected
    {
        get { return _selected; }
        set
        {
            this.SetProperty(ref _selected, value, "Selected");
        }
    }

    protected override void OnShowStart()
    {
        // OnClickEquipment writes this value, so the last clicked equipment is preselected the
        // next time the view is shown.
        EquipmentObject meta = UiState.SelectedPlayerEquipment;
        ModelName = HeroManager.CharacterMeta.ModelMeta.Name;
        if (meta != null)
        {
            // p.Meta may still be null before the first list reply, so rows are matched by part.
            EquipmentItemViewModel vm = EquipmentList.FirstOrDefault(p => p.Part == meta.Part) ??
                               EquipmentList.FirstOrDefault();
            if (vm.Meta != null)
            {
                OnClickEquipment(vm);
            }
            else
            {
                // Marked only; the list reply re-selects it once its meta is filled.
                foreach (EquipmentItemViewModel evm in EquipmentList)
                {
                    evm.Selected = evm == vm;
                }
            }
        }

        // The list is requested on every show, so row metas and the selected row's panels are
        // refreshed when the reply arrives.
        NetworkFactory.SendOperationEvent(OperationEventCode.玩家_装备列表, new object[] { 123 });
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
    /// One required item row. The text is green when the amount held meets the amount needed (5 of
    /// 5 is green, 3 of 5 is red), and clicking it opens the static detail view for the item.
    /// </summary>
    public class PropItemViewModel : BindableObject
    {
        private int _realAmount;
        

        public int RealAmount
        {
            get { return _realAmount; }
            set { this.SetProperty(ref _realAmount, value, "RealAmount"); }
        }

        private int _targetAmount;

        public int TargetAmount
        {
            get { return _targetAmount; }
            set
            {
                this.SetProperty(ref _targetAmount, value, "TargetAmount"); 
            }
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set
            {
                this.SetProperty(ref _sprite, value, "Sprite");
            }
        }

        private Color _textColor;

        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                this.SetProperty(ref _textColor, value, "TextColor");
            }
        }

        private ICommand _clickPropMeta;

        public ICommand ClickPropMeta
        {
            get { return _clickPropMeta; }
            set
            {
                this.SetProperty(ref _clickPropMeta, value, "ClickPropMeta");
            }
        }

        public PropItemViewModel(PropObject meta, int realAmount, int targetAmount)
        {
            
            // The lambda captures the meta parameter, so each row opens the details of its own
            // item.
            ClickPropMeta = new DelegateCommand(() => 视图_道具静态详情.Show(meta));
            Sprite = meta.Icon;
            RealAmount = realAmount;
            TargetAmount = targetAmount;
            if (RealAmount >= TargetAmount)
            {
                TextColor = Color.green;
            }
            else
            {
                TextColor = Color.red;
            }
        }
    }
    
    

    
    private string _name;
    public string Name
    {
        get { return _name; }
        set { this.SetProperty(ref _name, value, "Name"); }
    }
    private string _nextName;
    public string NextName
    {
        get { return _nextName; }
        set { this.SetProperty(ref _nextName, value, "NextName"); }
    }
    private int _level;
    public int Level
    {
        get { return _level; }
        set { this.SetProperty(ref _level, value, "Level"); }
    }
    private int _nextLevel;
    public int NextLevel
    {
        get { return _nextLevel; }
        set { this.SetProperty(ref _nextLevel, value, "NextLevel"); }
    }
    
    
    
    
    private string _sprite;
    public string Sprite
    {
        get { return _sprite; }
        set { this.SetProperty(ref _sprite, value, "Sprite"); }
    }
    private string _nextSprite;
    public string NextSprite
    {
        get { return _nextSprite; }
        set { this.SetProperty(ref _nextSprite, value, "NextSprite"); }
    }

    
    private ICommand _clickCommand;

    public ICommand ClickCommand
    {
        get { return _clickCommand; }
        set { this.SetProperty(ref _clickCommand, value, "ClickCommand"); }
    }
    
    public ObservableList<EquipmentItemViewModel> EquipmentList { get; set; } = new ObservableList<EquipmentItemViewModel>();



    public ObservableList<GainItemViewModel> BaseGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<GainItemViewModel> NextBaseGain { get; set; } = new ObservableList<GainItemViewModel>();

    public ObservableList<PropItemViewModel> PropList { get; set; } = new ObservableList<PropItemViewModel>();


    /// <summary>
    /// Clearing every row before setting this one keeps exactly one row selected. SetMeta
    /// dereferences vm.Meta, so only rows with a meta may reach here; OnShowStart checks this
    /// before calling. The requirement request uses the row's Part.
    /// </summary>
    protected void OnClickEquipment(EquipmentItemViewModel vm)
    {
        foreach (EquipmentItemViewModel evm in EquipmentList)
        {
            evm.Selected = false;
        }
        
        vm.Selected = true;

        _selectedEquipment = vm;
        UiState.SelectedPlayerEquipment = vm.Meta;
        SetMeta(vm.Meta);
        NetworkFactory.SendOperationEvent(OperationEventCode.玩家_当前装备升级需求, new object[] { (byte) _selectedEquipment.Part});
    }

    /// <summary>
    /// Set only by OnClickEquipment; 升级装备 and 升十级 read its Meta.Part, so a row must have been
    /// clicked with a meta before either is called.
    /// </summary>
    private EquipmentItemViewModel _selectedEquipment;

    public void 升级装备()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.玩家_升级当前装备, new object[] { (byte) _selectedEquipment.Meta.Part});
    }
    
    public void 升十级()
    {
        NetworkFactory.SendOperationEvent((OperationEventCode.道具_一键升级装备), new object[] { (byte) _selectedEquipment.Meta.Part});
    }

    
    
    
    
    /// <summary>
    /// Both stay null until SetMeta runs. _nextMeta is also null when the current meta has no next
    /// level, and ClickCurrent and ClickNext check for null before using them.
    /// </summary>
    private EquipmentObject _meta;
    private EquipmentObject _nextMeta;
    private bool _hasNextLevel;
    public bool HasNextLevel
    {
        get { return _hasNextLevel; }
        set
        {
            this.SetProperty(ref _hasNextLevel, value, "HasNextLevel");
        }
    }

    private ICommand _clickEquipmentMeta;
    public ICommand ClickEquipmentMeta
    {
        get { return _clickEquipmentMeta; }
        set { this.SetProperty(ref _clickEquipmentMeta, value, "ClickEquipmentMeta"); }
    }
    private ICommand _clickNextEquipmentMeta;
    public ICommand ClickNextEquipmentMeta
    {
        get { return _clickNextEquipmentMeta; }
        set { this.SetProperty(ref _clickNextEquipmentMeta, value, "ClickNextEquipmentMeta"); }
    }

    /// <summary>
    /// Builds a title from the hero name and the part, using rich-text colour tags, and passes
    /// ObjectId.Empty as the instance id.
    /// </summary>
    private void ClickCurrent()
    {
        if (_meta != null)
        {
            视图_装备库.Show("<color=orange>" + HeroManager.HeroName + "</color>的<color=orange>" + _meta.Part + "</color>",_meta,MongoDB.Bson.ObjectId.Empty);
        }
    }
    private void ClickNext()
    {
        if (_nextMeta != null)
        {
            视图_道具静态详情.ShowPlayerEquipment(_nextMeta);
        }
    }
    
    /// <summary>
    /// meta must be non-null. Gain ids with no GainObject row are skipped. The next level is looked
    /// up as the same part at Level + 1: a level 4 meta looks up level 5 of its part.
    /// </summary>
    public void SetMeta(EquipmentObject meta)
    {
        _meta = meta;
        Id = _meta.Id;
        Level = _meta.Level;
        Name = _meta.Name;
        Sprite = _meta.Icon;
        
        BaseGain.Clear();
        foreach (IntItem item in meta.PlayerBaseGain)
        {
            GainObject gain = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            if (gain != null)
            {
                GainItemViewModel vm = new GainItemViewModel(gain.Name, item.V);
                BaseGain.Add(vm);
            }
        }

        _nextMeta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Level == meta.Level + 1 && p.Part == meta.Part);
        if (_nextMeta != null)
        {
            HasNextLevel = true;
            NextName = _nextMeta.Name;
            NextLevel = _nextMeta.Level;
            NextSprite = _nextMeta.Icon;
            
            NextBaseGain.Clear();
            foreach (IntItem item in _nextMeta.PlayerBaseGain)
            {
                GainObject gain = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                if (gain != null)
                {
                    GainItemViewModel vm = new GainItemViewModel(gain.Name, item.V);
                    NextBaseGain.Add(vm);
                }
            }
        
        }
        else
        {
            // Only the flag changes in this branch. NextName, NextLevel, NextSprite and
            // NextBaseGain keep the values from the previously shown equipment, so bound views
            // must hide them by HasNextLevel.
            HasNextLevel = false;
        }

    }
}
