/*
 * Drives an upgrade screen for SBObject items. Showing the view requests the unequipped list; its
 * reply fills EquipmentList and selects one item, and selecting an item below level 5 requests
 * that item's upgrade requirements, whose reply fills CandidateList, Price and the material
 * counts. The user then opens slot 1 or 2, picks a candidate into it and submits, which sends the
 * selected item's id together with slot 1's candidate id. Both replies arrive through listeners
 * that are registered only while the component is enabled. _selectedVm, the two slot candidates,
 * _currentSlotId and _targetProp carry state between these steps.
 */
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using System.Linq;
using MongoDB.Bson;
using UnityEngine.UI;
using System;
using Hope.Common.Model;
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Code;
using ExitGames.Client.Photon;
using UnityEngine;
using Assets.Scripts;

public class 视图_神兵升级 : BaseViewModel<视图_神兵升级>
{
    /// <summary>
    /// Slot that the next picked candidate fills. OnClickCommand1 and OnClickCommand2 set it to 1
    /// or 2 before the candidate panel opens, and it starts at 1.
    /// </summary>
    private byte _currentSlotId = 1;
    public ObservableList<ItemViewModel> EquipmentList { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<CandidateItemViewModel> CandidateList { get; set; } = new ObservableList<CandidateItemViewModel>();

    /// <summary>
    /// Item being upgraded. OnClickSelectItem sets it and OnSubmitCommand reads its Id.
    /// </summary>
    private ItemViewModel _selectedVm;
    /// <summary>
    /// Candidates placed into slot 1 and slot 2 by OnSelectCandidate. A null slot 1 blocks
    /// submission, and only slot 1's Id is sent with the upgrade request.
    /// </summary>
    private CandidateItemViewModel _candidateVm1;
    private CandidateItemViewModel _candidateVm2;
    /// <summary>
    /// Static data of the next-level item, found in OnClickSelectItem and shown by
    /// ClickTargetCommand; it stays null if no matching PropObject exists.
    /// </summary>
    private PropObject _targetProp;

    /// <summary>
    /// Row in EquipmentList that pairs an owned item instance (Id) with its SBObject metadata; the
    /// constructor copies the display name, name and icon into bindable properties.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public SBObject Meta;

        private ObjectId _id;
        private string _name;
        private string _sprite;
        private string _label;
        private ICommand _clickCommand;
        private ICommand _selectCommand;
        private bool _selected;

        public ItemViewModel(ObjectId id, SBObject meta)
        {
            Id = id;
            Meta = meta;
            Label = meta.DisplayName;
            Name = meta.Name;
            Sprite = meta.Icon;
        }
        public ObjectId Id { get => _id; set => SetProperty(ref _id, value); }
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }
        public string Label { get => _label; set => SetProperty(ref _label, value); }
        public ICommand ClickCommand { get => _clickCommand; set => SetProperty(ref _clickCommand, value); }
        public ICommand SelectCommand { get => _selectCommand; set => SetProperty(ref _selectCommand, value); }
        public bool Selected { get => _selected; set => SetProperty(ref _selected, value); }
    }

    /// <summary>
    /// Row in CandidateList with the same shape as ItemViewModel, plus a record of which material
    /// slot it currently fills.
    /// </summary>
    public class CandidateItemViewModel : BindableObject
    {
        public SBObject Meta;

        private ObjectId _id;
        private string _name;
        private string _sprite;
        private string _label;
        private ICommand _clickCommand;
        private ICommand _selectCommand;
        private bool _selected;
        /// <summary>
        /// 1 or 2 while this candidate fills that slot, 0 while it fills none; only
        /// OnSelectCandidate changes it.
        /// </summary>
        public byte TargetSlotId;

        public CandidateItemViewModel(ObjectId id, SBObject meta)
        {
            Id = id;
            Meta = meta;
            Label = meta.DisplayName;
            Name = meta.Name;
            Sprite = meta.Icon;
        }
        public ObjectId Id { get => _id; set => SetProperty(ref _id, value); }
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }
        public string Label { get => _label; set => SetProperty(ref _label, value); }
        public ICommand ClickCommand { get => _clickCommand; set => SetProperty(ref _clickCommand, value); }
        public ICommand SelectCommand { get => _selectCommand; set => SetProperty(ref _selectCommand, value); }
        public bool Selected { get => _selected; set => SetProperty(ref _selected, value); }
    }

    /// <summary>
    /// True when the selected item's level is 5 or higher, in which case no upgrade requirements
    /// are requested.
    /// </summary>
    private bool _fullLevel;
    public bool FullLevel
    {
        get => _fullLevel;
        set => SetProperty(ref _fullLevel, value);
    }
    private string _spriteTarget;

    public string SpriteTarget
    {
        get => _spriteTarget;
        set => SetProperty(ref _spriteTarget, value);
    }

    private string _sprite0;
    public string Sprite0
    {
        get => _sprite0;
        set => SetProperty(ref _sprite0, value);
    }
    private string _sprite1;
    public string Sprite1
    {
        get => _sprite1;
        set => SetProperty(ref _sprite1, value);
    }
    private string _sprite2;
    public string Sprite2
    {
        get => _sprite2;
        set => SetProperty(ref _sprite2, value);
    }
    private string _label0;
    public string Label0
    {
        get => _label0;
        set => SetProperty(ref _label0, value);
    }
    private string _label1;
    public string Label1
    {
        get => _label1;
        set => SetProperty(ref _label1, value);
    }
    private string _label2;
    public string Label2
    {
        get => _label2;
        set => SetProperty(ref _label2, value);
    }
    private string _labelTarget;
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
    /// <summary>
    /// Set when a candidate is placed in the slot, and cleared whenever an item below level 5 is
    /// selected.
    /// </summary>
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
    /// <summary>
    /// Visibility of the candidate picking panel; opening a slot sets it, and picking a candidate,
    /// closing, or a new equipment list clears it.
    /// </summary>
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
    private int _price;
    public int Price
    {
        get => _price;
        set => SetProperty(ref _price, value);
    }
    private int _btNeedAmount;
    public int BTNeedAmount
    {
        get => _btNeedAmount;
        set => SetProperty(ref _btNeedAmount, value);
    }
    private int _btHasAmount;
    public int BTHasAmount
    {
        get => _btHasAmount;
        set => SetProperty(ref _btHasAmount, value);
    }
    private string _btStr;
    public string BTStr
    {
        get => _btStr;
        set => SetProperty(ref _btStr, value);
    }
    /// <summary>
    /// Listeners are added here and removed in OnDisable, so replies that arrive while the
    /// component is disabled are not handled.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.道具_获取未装备神兵, On道具_获取未装备神兵);
        NetworkFactory.AddSubEventListener(SubEventCode.神兵_获取升级需求, On神兵_获取升级需求);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.道具_获取未装备神兵, On道具_获取未装备神兵);
        NetworkFactory.RemoveSubEventListener(SubEventCode.神兵_获取升级需求, On神兵_获取升级需求);
    }
    /// <summary>
    /// Rebuilds EquipmentList from the server reply, then restores or picks a selection, which in
    /// turn requests upgrade requirements.
    /// </summary>
    private void On道具_获取未装备神兵(EventData response)
    {
        // Parameter 1 holds the item entries, each a dictionary with an instance id under key 1
        // and a type id under key 2; parameter 2 holds an optional id to preselect.
        GameUtils.TryReadDic(response.Parameters, 1, out IList dataList);
        GameUtils.TryReadDic(response.Parameters, 2, out ObjectId propId);
        EquipmentList.Clear();
        foreach (Dictionary<byte, object> data in dataList)
        {
            GameUtils.TryReadDic(data, 1, out ObjectId id);
            GameUtils.TryReadDic(data, 2, out short propTypeId);

            // Entries whose type id has no SBObject row are skipped, so the list can be shorter
            // than the reply.
            var meta = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == propTypeId);
            if (meta != null)
            {
                var itemVm = new ItemViewModel(id, meta);
                itemVm.SelectCommand = new DelegateCommand(() =>
                {
                    OnClickSelectItem(itemVm);
                });
                itemVm.ClickCommand = new DelegateCommand(() =>
                {
                    var propObj = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == meta.PropTypeId);
                    视图_道具实例详情.Show(itemVm.Id, propObj, ObjectId.Empty);
                });
                EquipmentList.Add(itemVm);
            }
        }
        // A non-empty id from the server replaces the id remembered in UiState.
        if (propId != ObjectId.Empty)
        {
            UiState.SelectedPropId = propId;
        }
        if (UiState.SelectedPropId != ObjectId.Empty)
        {
            // If the remembered id is no longer in the list, the first entry in reply order is
            // selected instead; nothing is selected when UiState holds no id at all.
            var vm = EquipmentList.FirstOrDefault(p => p.Id == UiState.SelectedPropId);
            if (vm == null)
            {
                vm = EquipmentList.FirstOrDefault();
            }
            if (vm != null)
            {
                OnClickSelectItem(vm);
            }
        }
        ShowBelowEquip = false;
        // Sorting happens after selection, so a fallback pick is the first entry as received, not
        // the highest level; levels 2, 4, 3 are shown as 4, 3, 2.
        EquipmentList.Sort((x, y) => y.Meta.Level.CompareTo(x.Meta.Level));
    }
    /// <summary>
    /// Reply to the request sent by OnClickSelectItem; it replaces the candidates and the cost
    /// figures for the current item.
    /// </summary>
    private void On神兵_获取升级需求(EventData response)
    {
        CandidateList.Clear();

        // Keys 1, 2 and 3 carry the silver price, the required material count and the owned
        // material count; key 101 carries the candidate entries.
        GameUtils.TryReadDic(response.Parameters, 1, out int price);//银币需求
        GameUtils.TryReadDic(response.Parameters, 2, out int btNeedAmount);//补天需求
        GameUtils.TryReadDic(response.Parameters, 3, out int btHasAmount);//补天数量

        GameUtils.TryReadDic(response.Parameters, 101, out IList candidatePropList);//候选道具
        Price = price;
        BTNeedAmount = btNeedAmount;
        BTHasAmount = btHasAmount;
        // For example, 3 owned and 5 needed gives "3/5".
        BTStr = $"{BTHasAmount}/{BTNeedAmount}";
        // Candidate entries use the same key 1 and key 2 layout as the equipment entries, and
        // unknown type ids are skipped here too.
        foreach (Dictionary<byte, object> data in candidatePropList)
        {
            GameUtils.TryReadDic(data, 1, out ObjectId id);
            GameUtils.TryReadDic(data, 2, out short propId);

            var meta = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == propId);
            if (meta != null)
            {
                var vm = new CandidateItemViewModel(id, meta);
                vm.ClickCommand = new DelegateCommand(() =>
                {
                    OnClickEquipment(vm.Id, propId);
                });
                vm.SelectCommand = new DelegateCommand(() =>
                {
                    OnSelectCandidate(vm);
                });
                CandidateList.Add(vm);
            }
        }
    }
    /// <summary>
    /// Places a candidate into the slot chosen by _currentSlotId and updates that slot's icon,
    /// label, ready flag and stored candidate.
    /// </summary>
    private void OnSelectCandidate(CandidateItemViewModel vm)
    {
        // An already-selected candidate cannot be picked again, so one candidate never fills both
        // slots.
        if (vm.Selected)
        {
            return;
        }
        // The slot's previous occupant is released, while a candidate in the other slot keeps its
        // selection. With A in slot 1 and B in slot 2, picking C for slot 1 clears A, keeps B, and
        // puts C in slot 1.
        foreach (var item in CandidateList)
        {
            if (item.TargetSlotId == _currentSlotId || !item.Selected)
            {
                item.TargetSlotId = 0;
                item.Selected = false;
            }
        }
        vm.Selected = true;
        vm.TargetSlotId = _currentSlotId;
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
    /// Marks one equipment row as selected, remembers it in UiState, and, below level 5, prepares
    /// slot 0, the target preview and the requirements request.
    /// </summary>
    private void OnClickSelectItem(ItemViewModel vm)
    {
        foreach (var item in EquipmentList)
        {
            item.Selected = false;
        }
        vm.Selected = true;
        _selectedVm = vm;
        UiState.SelectedPropId = _selectedVm.Id;
        // At level 5 or more only FullLevel is set; the slot, target and cost fields keep whatever
        // the previous selection left in them.
        if (vm.Meta.Level >= 5)
        {
            FullLevel = true;
        }
        else
        {
            FullLevel = false;

            Sprite0 = vm.Meta.Icon;
            Label0 = vm.Meta.DisplayName;
            ClickCommand0 = new DelegateCommand(() =>
            {
                OnClickEquipment(vm.Id, vm.Meta.PropTypeId);
            });
            // Both material slots are shown as empty for the new item, and the new requirements
            // reply will replace the candidate list.
            SlotReady1 = false;
            SlotReady2 = false;
            // The reply to this request is handled by On神兵_获取升级需求.
            NetworkFactory.SendOperationEvent(OperationEventCode.神兵_获取升级需求, vm.Id);
            if (_selectedVm == null)
            {
                return;
            }
            // The next level is the SBObject with the same Style and Name and a Level one higher;
            // a level 3 item looks for level 4.
            var next = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.Style == _selectedVm.Meta.Style && p.Name == _selectedVm.Meta.Name && p.Level == _selectedVm.Meta.Level + 1);
            if (next == null)
            {
                return;
            }
            _targetProp = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == next.PropTypeId);
            SpriteTarget = next.Icon;
            LabelTarget = next.DisplayName;
            // Slot candidates are cleared only when a next level was found; otherwise the previous
            // ones remain.
            _candidateVm1 = null;
            _candidateVm2 = null;
        }
    }
    /// <summary>
    /// Opens the instance detail view for an item, doing nothing when its type id has no PropObject
    /// row.
    /// </summary>
    private void OnClickEquipment(ObjectId id, short propId)
    {
        var propObj = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propId);
        if (propObj == null)
        {
            return;
        }
        视图_道具实例详情.Show(id, propObj, ObjectId.Empty);
    }
    /// <summary>
    /// Wires the fixed commands once; ClickCommand0 is rebuilt on each selection because it
    /// captures the selected item.
    /// </summary>
    protected override void OnStart()
    {
        ClickCommand1 = new DelegateCommand(OnClickCommand1);
        ClickCommand2 = new DelegateCommand(OnClickCommand2);
        CloseBelowCommand = new DelegateCommand(OnClickCloseBelowCommand);
        ClickTargetCommand = new DelegateCommand(() =>
        {
            视图_道具静态详情.Show(_targetProp);
        });
        ClickBTCommand = new DelegateCommand(() =>
        {
            视图_道具静态详情.ShowByPropType(PropType.补天缺神兵片);
        });
        ClickPriceCommand = new DelegateCommand(() =>
        {
            视图_道具静态详情.ShowByPropType(PropType.银币);
        });
        SubmitCommand = new DelegateCommand(OnSubmitCommand);
    }
    /// <summary>
    /// Checks are made in order: a slot 1 candidate, enough materials, then enough silver; each
    /// failure shows a bubble message and sends nothing.
    /// </summary>
    private void OnSubmitCommand()
    {
        if (_candidateVm1 == null)
        {
            视图_冒泡消息.ShowMessage("还不具备升级条件");
            return;
        }
        if (BTHasAmount < BTNeedAmount)
        {
            视图_冒泡消息.ShowMessage("补天数量不足");
            return;
        }
        // Compares the silver held by 视图_货币 against the price from the last requirements reply.
        if (视图_货币.RealSilver < Price)
        {
            视图_冒泡消息.ShowMessage("银币不足");
            return;
        }
        if (_selectedVm == null)
        {
            return;
        }
        // Sends the upgraded item's id followed by slot 1's candidate id.
        NetworkFactory.SendOperationEvent(OperationEventCode.神兵_升级, _selectedVm.Id, _candidateVm1.Id);
    }
    /// <summary>
    /// Selects slot 1 as the target for the next candidate pick and opens the candidate panel.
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
    /// Starts the chain: the unequipped list reply selects an item, which requests its upgrade
    /// requirements.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.道具_获取未装备神兵);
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
