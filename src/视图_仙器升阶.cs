/*
 * Drives a binding view for upgrading an unequipped XQObject item by using up two other items.
 * Showing the view sends a request, and its reply fills EquipmentList. Choosing an entry sends an
 * upgrade-info request for it, and that reply sets Price, the BT counts and CandidateList. The
 * user opens slot 1 or 2, which records _currentSlotId and shows the candidate panel, then picks a
 * candidate to fill that slot. SubmitCommand sends the selected id plus both candidate ids once
 * its local checks pass, and the two network handlers are attached only between OnEnable and
 * OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_仙器升阶 : BaseViewModel<视图_仙器升阶>
{
    /// <summary>
    /// Row in EquipmentList, built only from a server entry whose type id matches an XQObject meta;
    /// Selected marks the single item chosen for upgrade.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public XQObject Meta;
        private ObjectId _id;
        private string _name;
        private string _sprite;
        private string _label;
        private ICommand _clickCommand;
        private ICommand _selectCommand;
        private bool _selected;

        public ItemViewModel(ObjectId id, XQObject meta)
        {
            Id = id;
            Meta = meta;
            Label = meta.DisplayName;
            Name = meta.Name;
            Sprite = meta.Icon;
        }

        public ObjectId Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public ICommand SelectCommand
        {
            get => _selectCommand;
            set => SetProperty(ref _selectCommand, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }

    /// <summary>
    /// Item being upgraded; set by OnClickSelectItem and read by the next-level lookup and by
    /// OnSubmitCommand.
    /// </summary>
    private ItemViewModel _selectedVm;

    /// <summary>
    /// Row in CandidateList. TargetSlotId is 1 or 2 while the row fills that slot and 0 otherwise,
    /// and OnSelectCandidate relies on it to keep the other slot's choice.
    /// </summary>
    public class CandidateItemViewModel : BindableObject
    {
        public XQObject Meta;
        private ObjectId _id;
        private string _name;
        private string _sprite;
        private string _label;
        private ICommand _clickCommand;
        private ICommand _selectCommand;
        private bool _selected;
        public byte TargetSlotId;

        public CandidateItemViewModel(ObjectId id, XQObject meta)
        {
            Id = id;
            Meta = meta;
            Label = meta.DisplayName;
            Name = meta.Name;
            Sprite = meta.Icon;
        }

        public ObjectId Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public ICommand SelectCommand
        {
            get => _selectCommand;
            set => SetProperty(ref _selectCommand, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }

    /// <summary>
    /// Choices for slots 1 and 2; OnSubmitCommand refuses to send until both are set.
    /// </summary>
    private CandidateItemViewModel _candidateVm1;
    private CandidateItemViewModel _candidateVm2;
    /// <summary>
    /// Prop entry for the next-level preview, opened by ClickTargetCommand.
    /// </summary>
    private PropObject _targetProp;
    private bool _fullLevel;

    public bool FullLevel
    {
        get => _fullLevel;
        set => SetProperty(ref _fullLevel, value);
    }

    public ObservableList<ItemViewModel> EquipmentList { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<CandidateItemViewModel> CandidateList { get; set; } = new ObservableList<CandidateItemViewModel>();
    private string _spriteTarget;
    private string _sprite0;
    private string _sprite1;
    private string _sprite2;
    private string _label0;
    private string _label1;
    private string _label2;
    private string _labelTarget;

    public string SpriteTarget
    {
        get => _spriteTarget;
        set => SetProperty(ref _spriteTarget, value);
    }

    public string Sprite0
    {
        get => _sprite0;
        set => SetProperty(ref _sprite0, value);
    }

    public string Sprite1
    {
        get => _sprite1;
        set => SetProperty(ref _sprite1, value);
    }

    public string Sprite2
    {
        get => _sprite2;
        set => SetProperty(ref _sprite2, value);
    }

    public string Label0
    {
        get => _label0;
        set => SetProperty(ref _label0, value);
    }

    public string Label1
    {
        get => _label1;
        set => SetProperty(ref _label1, value);
    }

    public string Label2
    {
        get => _label2;
        set => SetProperty(ref _label2, value);
    }

    public string LabelTarget
    {
        get => _labelTarget;
        set => SetProperty(ref _labelTarget, value);
    }

    private ICommand _clickCommand0;

    public ICommand ClickCommand0
    {
        get => _clickCommand0;
        set => SetProperty(ref _clickCommand0, value);
    }

    private ICommand _clickCommand1;

    public ICommand ClickCommand1
    {
        get => _clickCommand1;
        set => SetProperty(ref _clickCommand1, value);
    }

    private ICommand _clickCommand2;

    public ICommand ClickCommand2
    {
        get => _clickCommand2;
        set => SetProperty(ref _clickCommand2, value);
    }

    private ICommand _clickTargetCommand;

    public ICommand ClickTargetCommand
    {
        get => _clickTargetCommand;
        set => SetProperty(ref _clickTargetCommand, value);
    }

    private ICommand _clickBTCommand;

    public ICommand ClickBTCommand
    {
        get => _clickBTCommand;
        set => SetProperty(ref _clickBTCommand, value);
    }

    private ICommand _clickPriceCommand;

    public ICommand ClickPriceCommand
    {
        get => _clickPriceCommand;
        set => SetProperty(ref _clickPriceCommand, value);
    }

    private ICommand _closeBelowCommand;

    public ICommand CloseBelowCommand
    {
        get => _closeBelowCommand;
        set => SetProperty(ref _closeBelowCommand, value);
    }

    private ICommand _submitCommand;

    public ICommand SubmitCommand
    {
        get => _submitCommand;
        set => SetProperty(ref _submitCommand, value);
    }

    private bool _slotReady1;

    public bool SlotReady1
    {
        get => _slotReady1;
        set => SetProperty(ref _slotReady1, value);
    }

    private bool _slotReady2;

    public bool SlotReady2
    {
        get => _slotReady2;
        set => SetProperty(ref _slotReady2, value);
    }

    private bool _showBelowEquip;

    public bool ShowBelowEquip
    {
        get => _showBelowEquip;
        set => SetProperty(ref _showBelowEquip, value);
    }

    private ICommand _clickEquipmentMeta;

    public ICommand ClickEquipmentMeta
    {
        get => _clickEquipmentMeta;
        set => SetProperty(ref _clickEquipmentMeta, value);
    }

    private ICommand _clickNextEquipmentMeta;

    public ICommand ClickNextEquipmentMeta
    {
        get => _clickNextEquipmentMeta;
        set => SetProperty(ref _clickNextEquipmentMeta, value);
    }

    /// <summary>
    /// Slot that the next candidate pick fills; it starts at 1, so picking a candidate before
    /// opening any slot fills slot 1.
    /// </summary>
    private byte _currentSlotId = 1;

    private int _price;

    private int _btNeedAmount;

    private int _btHasAmount;

    private string _btStr;

    public int Price
    {
        get => _price;
        set => SetProperty(ref _price, value);
    }

    public int BTNeedAmount
    {
        get => _btNeedAmount;
        set => SetProperty(ref _btNeedAmount, value);
    }

    public int BTHasAmount
    {
        get => _btHasAmount;
        set => SetProperty(ref _btHasAmount, value);
    }

    public string BTStr
    {
        get => _btStr;
        set => SetProperty(ref _btStr, value);
    }

    /// <summary>
    /// Handlers are added here and removed with the same method groups in OnDisable, so replies
    /// arriving while the view is disabled do not reach these methods.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.取未装备仙器, On道具_获取未装备仙器);
        NetworkFactory.AddSubEventListener(SubEventCode.获取仙器升级信息, On仙器_获取升级需求);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.取未装备仙器, On道具_获取未装备仙器);
        NetworkFactory.RemoveSubEventListener(SubEventCode.获取仙器升级信息, On仙器_获取升级需求);
    }

    /// <summary>
    /// Reply to the request from OnShowStart: key 1 holds the item list, key 2 an id to preselect.
    /// Each list entry must be a Dictionary&lt;byte, object&gt;, because the foreach casts it.
    /// </summary>
    private void On道具_获取未装备仙器(EventData response)
    {
        response.Parameters.TryReadDic((byte)1, out IList list);
        response.Parameters.TryReadDic((byte)2, out ObjectId id);
        EquipmentList.Clear();
        foreach (Dictionary<byte, object> parameters in list)
        {
            parameters.TryReadDic((byte)1, out ObjectId itemId);
            parameters.TryReadDic((byte)2, out short propTypeId);
            var meta = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == propTypeId);
            // Entries whose type id has no XQObject meta are skipped, so EquipmentList can be
            // shorter than the reply.
            if (meta == null) continue;
            var vm = new ItemViewModel(itemId, meta);
            // The lambdas capture this iteration's vm, so each row's commands act on its own
            // entry.
            vm.SelectCommand = new DelegateCommand(() => OnClickSelectItem(vm));
            vm.ClickCommand = new DelegateCommand(() =>
                视图_道具实例详情.Show(vm.Id, MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == meta.PropTypeId), ObjectId.Empty));
            EquipmentList.Add(vm);
        }

        // An id from the server overrides the remembered UiState.SelectedPropId; if neither is
        // set, no item is selected.
        if (id != ObjectId.Empty) UiState.SelectedPropId = id;
        if (UiState.SelectedPropId != ObjectId.Empty)
        {
            var vm = EquipmentList.FirstOrDefault(p => p.Id == UiState.SelectedPropId);
            // If the remembered item is not in the new list, the first entry is chosen instead; an
            // empty list leaves vm null and nothing is selected.
            if (vm == null) vm = EquipmentList.FirstOrDefault();
            if (vm != null) OnClickSelectItem(vm);
        }

        ShowBelowEquip = false;
        // Sorting by Level, highest first, runs after selection; the chosen row keeps its Selected
        // flag because the sort only reorders the same row objects.
        EquipmentList.Sort((ItemViewModel x, ItemViewModel y) => y.Meta.Level.CompareTo(x.Meta.Level));
    }

    /// <summary>
    /// Reply to the upgrade-info request from OnClickSelectItem: keys 1, 2 and 3 hold the silver
    /// price and the needed and owned BT amounts, key 101 the candidate list.
    /// </summary>
    private void On仙器_获取升级需求(EventData response)
    {
        // The list is rebuilt on every reply, so rows from an earlier reply do not remain.
        CandidateList.Clear();

        response.Parameters.TryReadDic((byte)1, out int price);
        response.Parameters.TryReadDic((byte)2, out int btNeedAmount);
        response.Parameters.TryReadDic((byte)3, out int btHasAmount);
        response.Parameters.TryReadDic((byte)101, out IList itemList);
        Price = price;
        BTNeedAmount = btNeedAmount;
        BTHasAmount = btHasAmount;
        // For example, 3 owned and 5 needed gives "3/5".
        BTStr =$"{BTHasAmount}/{BTNeedAmount}";
        foreach (Dictionary<byte, object> parameters in itemList)
        {
            parameters.TryReadDic((byte)1, out ObjectId itemId);
            parameters.TryReadDic((byte)2, out short propTypeId);
            var meta = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == propTypeId);
            if (meta == null) continue;
            var vm = new CandidateItemViewModel(itemId, meta);
            // Clicking opens the instance detail view; selecting puts the row into the slot given
            // by _currentSlotId.
            vm.ClickCommand = new DelegateCommand(() => OnClickEquipment(vm.Id, propTypeId));
            vm.SelectCommand = new DelegateCommand(() => OnSelectCandidate(vm));
            CandidateList.Add(vm);
        }
    }

    /// <summary>
    /// Puts vm into the current slot. A row that is already selected, in either slot, is ignored,
    /// so one item cannot fill both slots.
    /// </summary>
    private void OnSelectCandidate(CandidateItemViewModel vm)
    {
        if (vm.Selected) return;
        foreach (CandidateItemViewModel p in CandidateList)
        {
            // Keeps the row chosen for the other slot and clears every other row, including the
            // one previously in this slot. Example: A fills slot 1, slot 2 is open and B is
            // picked, so A is skipped and B gets slot 2; picking C later with slot 1 open clears A
            // and keeps B.
            if (p.TargetSlotId != _currentSlotId && p.Selected) continue;
            p.TargetSlotId = 0;
            p.Selected = false;
        }

        vm.Selected = true;
        vm.TargetSlotId = _currentSlotId;
        // Hides the candidate panel opened by OnClickCommand1 or OnClickCommand2.
        ShowBelowEquip = false;
        if (_currentSlotId == 1)
        {
            Sprite1 = vm.Meta.Icon;
            Label1 = vm.Meta.DisplayName;
            SlotReady1 = true;
            _candidateVm1 = vm;
        }
        else if (_currentSlotId == 2)
        {
            Sprite2 = vm.Meta.Icon;
            Label2 = vm.Meta.DisplayName;
            SlotReady2 = true;
            _candidateVm2 = vm;
        }
    }

    /// <summary>
    /// Selects an artifact to upgrade. From level 5 on it sets FullLevel, clears the slot choices
    /// and returns, so the target preview and upgrade-info request are skipped.
    /// </summary>
    private void OnClickSelectItem(ItemViewModel vm)
    {
        // Only one row stays selected, and its id is stored in UiState so the next list reply can
        // reselect it.
        foreach (var item in EquipmentList) item.Selected = false;
        vm.Selected = true;
        _selectedVm = vm;
        UiState.SelectedPropId = _selectedVm.Id;
        if (vm.Meta.Level >= 5)
        {
            FullLevel = true;
            CandidateList.Clear();
            _candidateVm1 = null;
            _candidateVm2 = null;
            SlotReady1 = false;
            SlotReady2 = false;
            return;
        }

        FullLevel = false;
        Sprite0 = vm.Meta.Icon;
        Label0 = vm.Meta.DisplayName;
        // Rebuilt on each selection so the slot-0 button opens details for the current item.
        ClickCommand0 = new DelegateCommand(() => OnClickEquipment(vm.Id, vm.Meta.PropTypeId));
        SlotReady1 = false;
        SlotReady2 = false;
        // The reply is handled by On仙器_获取升级需求, which replaces CandidateList.
        NetworkFactory.SendOperationEvent(OperationEventCode.仙器升级信息, vm.Id);
        if (_selectedVm == null) return;
        // The next-level entry shares Style and Name and has Level one higher, so a level 3 item
        // looks for a level 4 entry. With no match the method returns, leaving the preview sprite,
        // label and slot choices as they were.
        var nextMeta = MetaTable<XQObject>.ItemList.FirstOrDefault(p =>
            p.Style == _selectedVm.Meta.Style && p.Name == _selectedVm.Meta.Name &&
            p.Level == _selectedVm.Meta.Level + 1);
        if (nextMeta == null) return;
        _targetProp = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == nextMeta.PropTypeId);
        SpriteTarget = nextMeta.Icon;
        LabelTarget = nextMeta.DisplayName;
        // Drops the slot choices made for the previous item, so OnSubmitCommand refuses until both
        // slots are filled again.
        _candidateVm1 = null;
        _candidateVm2 = null;
    }

    /// <summary>
    /// Shows instance details only when propId has a PropObject entry; otherwise the click does
    /// nothing.
    /// </summary>
    private void OnClickEquipment(ObjectId id, short propId)
    {
        var prop = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propId);
        if (prop == null) return;
        视图_道具实例详情.Show(id, prop, ObjectId.Empty);
    }

    /// <summary>
    /// Binds the fixed commands once; ClickCommand0 and each row's commands are set later, as data
    /// arrives.
    /// </summary>
    protected override void OnStart()
    {
        ClickCommand1 = new DelegateCommand(OnClickCommand1);
        ClickCommand2 = new DelegateCommand(OnClickCommand2);
        CloseBelowCommand = new DelegateCommand(OnClickCloseBelowCommand);
        ClickTargetCommand = new DelegateCommand(() => 视图_道具静态详情.Show(_targetProp));
        ClickBTCommand = new DelegateCommand(() =>
            视图_道具静态详情.ShowByPropType(PropType.虚空补天));
        ClickPriceCommand = new DelegateCommand(() =>
            视图_道具静态详情.ShowByPropType(PropType.银币));
        SubmitCommand = new DelegateCommand(OnSubmitCommand);
    }

    /// <summary>
    /// Checks run in order: both slots filled, enough BT, enough silver, each showing its own
    /// message and stopping. Example: BTHasAmount 2 with BTNeedAmount 3 stops at the second check
    /// even if silver is also short.
    /// </summary>
    private void OnSubmitCommand()
    {
        if (_candidateVm1 == null || _candidateVm2 == null)
        {
            视图_冒泡消息.ShowMessage("还不具备升级条件");
            return;
        }

        if (BTHasAmount < BTNeedAmount)
        {
            视图_冒泡消息.ShowMessage("补天数量不足");
            return;
        }

        // Silver is compared with 视图_货币.RealSilver, while the BT amounts come from the last
        // upgrade-info reply.
        if (视图_货币.RealSilver < Price)
        {
            视图_冒泡消息.ShowMessage("银币不足");
            return;
        }

        if (_selectedVm == null) return;
        // Sends the upgraded item's id first, then the slot 1 and slot 2 candidate ids.
        NetworkFactory.SendOperationEvent(OperationEventCode.仙器升级, _selectedVm.Id, _candidateVm1.Id,
            _candidateVm2.Id);
    }

    /// <summary>
    /// Records which slot the next candidate pick fills and opens the candidate panel.
    /// </summary>
    private void OnClickCommand1()
    {
        _currentSlotId = 1;
        ShowBelowEquip = true;
    }

    private void OnClickCommand2()
    {
        _currentSlotId = 2;
        ShowBelowEquip = true;
    }

    private void OnClickCloseBelowCommand()
    {
        ShowBelowEquip = false;
    }

    /// <summary>
    /// Each show asks for the unequipped list again; the reply is handled by On道具_获取未装备仙器.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.道具_获取未装备的道具请求);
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
}
