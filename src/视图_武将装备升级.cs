/*
 * A view model for an equipment-upgrade screen for the animal held in UiState.SelectedAnimal.
 * OnStart builds one slot per EquipmentPartTypeCode value. OnShowStart may select a slot and asks
 * the server for the animal's equipment list. Each selection, whether by click, on show or after a
 * list reply, goes through OnClickEquipment. That method fills the current and next-level panels
 * via SetMeta and requests the upgrade requirements, whose reply fills the gold and prop rows. The
 * network listeners exist only between OnEnable and OnDisable, and the upgrade methods act on the
 * slot chosen last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.视图;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_武将装备升级 : BaseViewModel<视图_武将装备升级>
{
    /// <summary>
    /// One bound row of a stat gain: a display name from the GainObject table and the amount taken
    /// from the equipment meta.
    /// </summary>
    public class GainItemViewModel : BindableObject
    {
        private string _name;
        private int _gainValue;
        
        public GainItemViewModel(string name, int v)
        {
            Name = name;
            GainValue = v;
        }

        public string Name
        {
            get { return _name;}
            set { SetProperty(ref _name, value, "Name"); }
        }
        
        public int GainValue
        {
            get { return _gainValue;}
            set { SetProperty(ref _gainValue, value, "GainValue"); }
        }
    }

    /// <summary>
    /// One bound row of a prop that an upgrade needs. Its text colour is computed once in the
    /// constructor, so setting RealAmount or TargetAmount later does not recolour it.
    /// </summary>
    public class PropItemViewModel : BindableObject
    {
        private int _realAmount;
        private int _targetAmount;
        private string _sprite;
        private Color _textColor;
        private ICommand _clickPropMeta;

        public PropItemViewModel(PropObject meta, int realAmount, int targetAmount)
        {
            // The lambda captures meta, so each row's command opens 视图_道具静态详情 for its own prop.
            ClickPropMeta = new DelegateCommand(() => { 视图_道具静态详情.Show(meta); });
            Sprite = meta.Icon;
            RealAmount = realAmount;
            TargetAmount = targetAmount;

            // For example, owning 3 of a needed 5 gives red, and 5 of 5 gives green.
            if (RealAmount >= TargetAmount)
            {
                TextColor = Color.green;
            }
            else
            {
                TextColor = Color.red;
            }
        }
        
        public int RealAmount
        {
            get { return _realAmount;}
            set { SetProperty(ref _realAmount, value, "RealAmount"); }
        }
        
        public int TargetAmount
        {
            get { return _targetAmount;}
            set { SetProperty(ref _targetAmount, value, "TargetAmount"); }
        }
        
        public string Sprite
        {
            get { return _sprite;}
            set { SetProperty(ref _sprite, value, "Sprite"); }
        }
        
        public Color TextColor
        {
            get { return _textColor;}
            set { SetProperty(ref _textColor, value, "TextColor"); }
        }
        
        public ICommand ClickPropMeta
        {
            get => _clickPropMeta;
            set { SetProperty(ref _clickPropMeta, value, "ClickPropMeta"); }
        }
    }
    
    /// <summary>
    /// Holds one entry per EquipmentPartTypeCode value, in enum order. The network handlers find
    /// entries by Part, not by index.
    /// </summary>
    public ObservableList<EquipmentItemViewModel> EquipmentList { get; set; } = new ObservableList<EquipmentItemViewModel>();

    /// <summary>
    /// BaseGain and NextBaseGain are rebuilt by SetMeta, and PropList is rebuilt by the
    /// upgrade-requirement reply.
    /// </summary>
    public ObservableList<GainItemViewModel> BaseGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<GainItemViewModel> NextBaseGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<PropItemViewModel> PropList { get; set; } = new ObservableList<PropItemViewModel>();
    private string _modelName;
    public string ModelName
    {
        get { return _modelName;}
        set { SetProperty(ref _modelName, value, "ModelName"); }
    }
    
    private string _animalName;
    public string AnimalName
    {
        get { return _animalName;}
        set { SetProperty(ref _animalName, value, "AnimalName"); }
    }
 
   
    private void OnEnable()
    {
      // Each registration here is matched by a removal in OnDisable, so replies reach this view
      // only while it is enabled.
      NetworkFactory.AddSubEventListener(SubEventCode.玩家_武将_装备_列表, 武将_装备_列表);
      NetworkFactory.AddSubEventListener(SubEventCode.武将_装备_升级需求, 武将_装备_升级需求);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.玩家_武将_装备_列表, 武将_装备_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.武将_装备_升级需求, 武将_装备_升级需求);
    }
    
    private void 武将_装备_升级需求(EventData response)
    {
        // Reply keys: 1 is the gold the player has, 2 is the gold the upgrade needs, and 3 is a
        // list of PropRequirementItem.
        GameUtils.TryReadDic(response.Parameters, 1, out int realGold);
        GameUtils.TryReadDic(response.Parameters, 2, out int targetGold);
        GameUtils.TryReadDic(response.Parameters, 3, out IList plist);
        Debug.LogFormat("real={0},target={1},props={2}",realGold, targetGold, plist.Count);
        TargetGold = targetGold;
        // For example, 800 owned against 1000 needed shows the gold in red.
        if (realGold >= TargetGold)
        {
            GoldColor = Color.green;
        }
        else
        {
            GoldColor = Color.red;

        }

        PropList.Clear();
        // Requirements whose PropTypeId has no PropObject meta are dropped without a row.
        foreach (PropRequirementItem item in plist)
        {
            var prop = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == item.PropTypeId);
            if (prop != null)
            {
                var vm = new PropItemViewModel(prop, item.RealAmount, item.RequirementAmount);
                PropList.Add(vm);
            }
        }
    }
    
    private void 武将_装备_列表(EventData response)
    {
        // Key 1 holds one dictionary per slot. Within each, key 1 is the part and key 2 is the
        // level, and these two choose the meta.
        GameUtils.TryReadDic(response.Parameters, 1, out IList list);
        foreach (Dictionary<byte, object> dic in list)
        {
            GameUtils.TryReadDic(dic, 1, out EquipmentPartTypeCode part);
            GameUtils.TryReadDic(dic, 2, out byte level);
            GameUtils.TryReadDic(dic, 3, out short attack);
            GameUtils.TryReadDic(dic, 4, out short blood);
            // Parts that are not in EquipmentList are skipped.
            var vm = EquipmentList.FirstOrDefault(p => p.Part == part);
            if (vm != null)
            {
                // The meta must match both part and level. It can be null when the table has no
                // such pair, and it is passed on as is.
                var meta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Part == vm.Part && p.Level == level);
                vm.SetBaseMeta(meta);
            }
        }
        // Re-running the selection rebuilds the panels and asks again for the requirements, so
        // they reflect the levels just received.
        var selectedVm = EquipmentList.FirstOrDefault(p => p.Selected);
        if (selectedVm != null)
        {
            OnClickEquipment(selectedVm);
        }
    }

    protected override void OnStart()
    {
   
        // The list is cleared first so that a repeated OnStart does not duplicate the slots.
        EquipmentList.Clear();
        var values = Enum.GetValues(typeof(EquipmentPartTypeCode));
        foreach (EquipmentPartTypeCode value in values)
        {
            var vm = new EquipmentItemViewModel(value);
            // vm is declared inside the loop, so each command's closure selects its own slot.
            vm.ClickCommand = new DelegateCommand(() => { OnClickEquipment(vm); });
            EquipmentList.Add(vm);
        }

        ClickEquipmentMeta = new DelegateCommand(ClickCurrent);
        ClickNextEquipmentMeta = new DelegateCommand(ClickNext);
    }

    protected override void OnShowStart()
    {
        // When no equipment is preselected, no slot is chosen here. In that case the list reply
        // does not choose one either, because none is marked Selected.
        var meta = UiState.SelectedAnimalEquipment;
        ModelName = UiState.SelectedAnimal.ModelMeta.Name;
        AnimalName = UiState.SelectedAnimal.AnimalName;
        if (meta != null)
        {
            // Picks the slot whose current meta has the preselected part, or else the first slot.
            var vm = EquipmentList.FirstOrDefault(p => p.Meta.Part == meta.Part) ?? EquipmentList.FirstOrDefault();
            OnClickEquipment(vm);
  
        }
        // The reply to this request is handled by 武将_装备_列表.
        NetworkFactory.SendOperationEvent(OperationEventCode.玩家_武将_装备_列表, UiState.SelectedAnimal.Id);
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
    /// Clears every Selected flag before setting the new one, so at most one slot is marked. It
    /// also stores the slot that 升级装备 and 升十级 act on.
    /// </summary>
    protected void OnClickEquipment(EquipmentItemViewModel vm)
    {
        foreach (var item in this.EquipmentList)
        {
            item.Selected = false;
        }

        vm.Selected = true;
        _selectedEquipment = vm;
        SetMeta(vm.Meta);
        // The requirement reply arrives later in 武将_装备_升级需求 and replaces TargetGold, GoldColor and
        // PropList.
        NetworkFactory.SendOperationEvent(OperationEventCode.武将_装备_升级需求, (byte) _selectedEquipment.Part);
    }

    public void 升级装备()
    {
        // Sends the part of the selected slot's meta, so a slot must have been chosen through
        // OnClickEquipment first.
        NetworkFactory.SendOperationEvent(OperationEventCode.武将_装备_升级, (byte) _selectedEquipment.Meta.Part);
    }

    public void 升十级()
    {
        // Same as 升级装备 but with the ten-level operation code.
        NetworkFactory.SendOperationEvent(OperationEventCode.武将_装备_升十级, (byte) _selectedEquipment.Meta.Part);
    }
    
    private void ClickCurrent()
    {
        if (_meta != null)
        {
            // The title wraps the animal name and the part in orange rich-text colour tags. The
            // current meta and the animal Id are passed on to 视图_装备库.
            视图_装备库.Show("武将<color=orange>"+UiState.SelectedAnimal.AnimalName+"</color>的<color=orange>"+_meta.Part+"</color>", _meta, UiState.SelectedAnimal.Id);

        }
    }

    private void ClickNext()
    {
        if (_nextMeta != null)
        {
            // Does nothing on the last level, where SetMeta left _nextMeta null.
            视图_道具静态详情.ShowAnimalEquipment(_nextMeta);

        }
    }
    
    /// <summary>
    /// Copies the current meta into the bound fields and rebuilds BaseGain from those
    /// AnimalBaseGain entries whose Id resolves in the GainObject table, then does the same for the
    /// next level.
    /// </summary>
    public void SetMeta(EquipmentObject meta)
    {
        _meta = meta;
        Id = _meta.Id;
        Level = _meta.Level;
        Name = _meta.Name;
        Sprite = _meta.Icon;
        BaseGain.Clear();
        foreach (var item in meta.AnimalBaseGain)
        {
            var gain = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            if (gain != null)
            {
                var g = new GainItemViewModel(gain.Name, item.V);
                BaseGain.Add(g);
            }
        }

        // For example, a meta at level 4 looks for a meta with the same part at level 5. If there
        // is none, HasNextLevel becomes false.
        _nextMeta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Level == meta.Level + 1 && p.Part == meta.Part);
        if (_nextMeta != null)
        {
            HasNextLevel = true;
            NextName = _nextMeta.Name;
            NextLevel = _nextMeta.Level;
            NextSprite = _nextMeta.Icon;
            // Next-level fields and NextBaseGain change only inside this branch. When no next
            // level exists, they keep the values from the previous selection and only HasNextLevel
            // changes.
            NextBaseGain.Clear();
            foreach (var item in _nextMeta.AnimalBaseGain)
            {
                var gain = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                if (gain != null)
                {
                    var g = new GainItemViewModel(gain.Name, item.V);
                    NextBaseGain.Add(g);
                }
            }

          
        }
        else
        {
            HasNextLevel = false;
        }
    }

    /// <summary>
    /// _selectedEquipment is set by OnClickEquipment, while _meta and _nextMeta are set by SetMeta
    /// and read by ClickCurrent and ClickNext.
    /// </summary>
    private EquipmentItemViewModel _selectedEquipment;
    private EquipmentObject _meta;
    private EquipmentObject _nextMeta;

    private int _id;

    public int Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value, "Id"); }
    }

    private int _targetGold;

    /// <summary>
    /// TargetGold and GoldColor are written only by the upgrade-requirement reply.
    /// </summary>
    public int TargetGold
    {
        get { return _targetGold; }
        set { SetProperty(ref _targetGold, value, "TargetGold"); }
    }

    private Color _goldColor;

    public Color GoldColor
    {
        get { return _goldColor; }
        set { SetProperty(ref _goldColor, value, "GoldColor"); }
    }

    private bool _selected;

    public bool Selected
    {
        get { return _selected; }
        set { SetProperty(ref _selected, value, "Selected"); }
    }

    private bool _hasNextLevel;

    /// <summary>
    /// Tells the bindings whether the next-level panel has a meta behind it.
    /// </summary>
    public bool HasNextLevel
    {
        get { return _hasNextLevel; }
        set { SetProperty(ref _hasNextLevel, value, "HasNextLevel"); }
    }

    private int _level;

    public int Level
    {
        get { return _level; }
        set { SetProperty(ref _level, value, "Level"); }
    }

    private int _nextLevel;

    public int NextLevel
    {
        get { return _nextLevel; }
        set { SetProperty(ref _nextLevel, value, "NextLevel"); }
    }

    private string _name;

    public string Name
    {
        get { return _name; }
        set { SetProperty(ref _name, value, "Name"); }
    }


    private string _nextName;

    public string NextName
    {
        get { return _nextName; }
        set { SetProperty(ref _nextName, value, "NextName"); }
    }

    private string _sprite;

    public string Sprite
    {
        get { return _sprite; }
        set { SetProperty(ref _sprite, value, "Sprite"); }
    }

    private string _nextSprite;

    public string NextSprite
    {
        get { return _nextSprite; }
        set { SetProperty(ref _nextSprite, value, "NextSprite"); }
    }

    private ICommand _clickCommand;
    public ICommand ClickCommand
    {
        get => _clickCommand;
        set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
    }

    private ICommand _clickEquipmentMeta;

    /// <summary>
    /// Both commands are assigned in OnStart and open detail views for the current and the next
    /// level.
    /// </summary>
    public ICommand ClickEquipmentMeta
    {
        get => _clickEquipmentMeta;
        set { SetProperty(ref _clickEquipmentMeta, value, "ClickEquipmentMeta"); }
    }
    
    private ICommand _clickNextEquipmentMeta;

    public ICommand ClickNextEquipmentMeta
    {
        get => _clickNextEquipmentMeta;
        set { SetProperty(ref _clickNextEquipmentMeta, value, "ClickNextEquipmentMeta"); }
    }
}
