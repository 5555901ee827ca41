/*
 * Drives the character equipment refinement panel. On start it builds one selectable entry per
 * equipment part, and on show it reselects the part remembered in UiState and asks the server for
 * the equipment list. Selecting a part through OnClickEquipment copies its metadata into the bound
 * properties and requests that part's refinement requirements. The reply to that request fills the
 * saved and unsaved gain lists and colours the two material amounts. The equipment-list reply
 * updates each entry's metadata by part and level, then repeats the selection for the selected
 * entry, which sends another requirements request. Refining and saving send the selected part's
 * code, and the listeners are registered only while the component is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ExitGames.Client.Photon;

using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;

using MongoDB.Bson;

using Peppermint.DataBinding;

using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.视图;

public class 视图_角色装备炼化 : BaseViewModel<视图_角色装备炼化>
{
    private string _modelName;

    public string ModelName
    {
        get { return _modelName; }
        set { SetProperty(ref _modelName, value, "ModelName"); }
    }

    /// <summary>
    /// One row of a gain list: the gain's display name and its value already formatted by
    /// GainObject.ToPanelString.
    /// </summary>
    public class GainItemViewModel : BindableObject
    {
        string _name;
        string _gainValue;
        public GainItemViewModel(string name, string v)
        {
            Name = name;
            GainValue = v;
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public string GainValue
        {
            get { return _gainValue; }
            set { SetProperty(ref _gainValue, value, "GainValue"); }
        }
    }

    /// <summary>
    /// Entry last passed to OnClickEquipment; 保存属性 and 炼化装备 read its part, so a selection must have
    /// happened before either is called.
    /// </summary>
    private EquipmentItemViewModel _selectedEquipment;
    /// <summary>
    /// Metadata last passed to SetMeta; ClickCurrent reads its Part and passes it to the equipment
    /// library view.
    /// </summary>
    private EquipmentObject _meta;
    private EquipmentObject _nextMeta;
    private bool _enhanceRefine;
    private ICommand _clickPropMeta1;
    private ICommand _clickPropMeta2;
    private Color _textColor1;
    private Color _textColor2;
    private int _realAmount1;
    private int _realAmount2;
    private int _id;
    private int _targetGold;
    private Color _goldColor;
    private bool _selected;
    private bool _canRefine;
    private bool _hasUnsaved;
    private int _level;
    private int _nextLevel;
    private string _name;
    private string _sprite;
    private ICommand _clickCommand;
    private ICommand _clickEquipmentMeta;


    /// <summary>
    /// Listeners are added on enable and removed on disable, so replies that arrive while the panel
    /// is disabled are not handled here.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.角色_装备_列表, 角色_装备_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.角色_装备_炼化需求, 角色_装备_炼化需求);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_装备_列表, 角色_装备_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_装备_炼化需求, 角色_装备_炼化需求);
    }

    /// <summary>
    /// Handles the refinement-requirement reply: key 1 is the refine flag, keys 2 and 3 the two
    /// material amounts, key 4 the saved gains and key 5 the unsaved gains, each gain list holding
    /// IntItem id/value pairs.
    /// </summary>
    private void 角色_装备_炼化需求(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out bool canRefine);
        GameUtils.TryReadDic(response.Parameters, 2, out int amount1);
        GameUtils.TryReadDic(response.Parameters, 3, out int amount2);

        CanRefine = canRefine;

        // Both lists and HasUnsaved are reset before reading, so a reply without key 4 or 5 leaves
        // that list empty instead of showing the previously selected part's gains.
        HasUnsaved = false;
        RefineGain.Clear();
        UnsavedGain.Clear();
         
        if (GameUtils.TryReadDic(response.Parameters, 4, out IList list1) && list1 != null && list1.Count > 0)
        {
            foreach (IntItem item in list1)
            {
                // Gain ids that have no row in the GainObject table are logged and skipped, so the
                // shown list can be shorter than the received one.
                GainObject gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                if (gainMeta == null)
                {
                    Debug.LogErrorFormat("炼化属性不存在 " + item.Id);
                    continue;
                }
                RefineGain.Add(new GainItemViewModel(gainMeta.Name, gainMeta.ToPanelString(item.V)));

            }
        }

        if (GameUtils.TryReadDic(response.Parameters, 5, out IList list2) && list2 != null && list2.Count > 0)
        {
            // Set as soon as list 5 has any item, even if every id in it is then skipped.
            HasUnsaved = true;
            foreach (IntItem item in list2)
            {
                GainObject gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                if (gainMeta == null)
                {
                    Debug.LogErrorFormat("炼化属性不存在 " + item.Id);
                    continue;
                }
                UnsavedGain.Add(new GainItemViewModel(gainMeta.Name, gainMeta.ToPanelString(item.V)));

            }
        }

        RealAmount1 = amount1;
        RealAmount2 = amount2;
        // An amount of 10 or more is shown green, anything lower red; 9 gives red, 10 gives green.
        if (RealAmount1 >= 10)
        {
            TextColor1 = Color.green;
        }
        else
        {
            TextColor1 = Color.red;
        }

        if (RealAmount2 >= 10)
        {
            TextColor2 = Color.green;
        }
        else
        {
            TextColor2 = Color.red;
        }
    }

    public ObservableList<EquipmentItemViewModel> EquipmentList { get; set; } = new ObservableList<EquipmentItemViewModel>();

    /// <summary>
    /// Handles the equipment-list reply: key 1 holds one dictionary per part, with the part code
    /// under key 1 and the level under key 2. The matching entry gets the EquipmentObject whose
    /// part and level both match, or null if none does. Parts missing from the reply keep their
    /// earlier metadata.
    /// </summary>
    private void 角色_装备_列表(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList list);
        foreach (Dictionary<byte, object> item in list)
        {
            GameUtils.TryReadDic(item, 1, out EquipmentPartTypeCode part);
            GameUtils.TryReadDic(item, 2, out byte level);
            GameUtils.TryReadDic(item, 3, out short goldMax);
            GameUtils.TryReadDic(item, 4, out short refineTimes);

            var vm = EquipmentList.FirstOrDefault(p => p.Part == part);
            if (vm != null)
            {
                EquipmentObject meta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Part == vm.Part && p.Level == level);
                vm.SetBaseMeta(meta);
            }
        }

        // Selecting the selected entry again copies its new metadata into the panel and requests
        // the requirements for that part again.
        var selected = EquipmentList.FirstOrDefault(p => p.Selected);
        if (selected != null)
        {
            OnClickEquipment(selected);
        }
    }

    /// <summary>
    /// Creates one entry per EquipmentPartTypeCode value, in enum order. vm is declared inside the
    /// loop, so each click command captures its own entry.
    /// </summary>
    protected override void OnStart()
    {
        EquipmentList.Clear();
        foreach (EquipmentPartTypeCode part in Enum.GetValues(typeof(EquipmentPartTypeCode)))
        {
            var vm = new EquipmentItemViewModel(part);
            vm.ClickCommand = new DelegateCommand(() => OnClickEquipment(vm));
            EquipmentList.Add(vm);
        }

        ClickEquipmentMeta = new DelegateCommand(ClickCurrent);
        // Each prop button looks up an item by this exact name; if no item has that name, Show
        // receives null.
        ClickPropMeta1 = new DelegateCommand(() => 视图_道具静态详情.Show(MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Name == "九彩云龙珠")));
        ClickPropMeta2 = new DelegateCommand(() => 视图_道具静态详情.Show(MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Name == "高级九彩云龙珠")));

    }

    /// <summary>
    /// The part stored in UiState decides which entry is preselected, falling back to the first
    /// entry when no entry has that part. The list request is sent whether or not a part was
    /// stored.
    /// </summary>
    protected override void OnShowStart()
    {
        EquipmentObject meta = UiState.SelectedPlayerEquipment;
        ModelName = HeroManager.CharacterMeta.ModelMeta.Name;
        if (meta != null)
        {
            EquipmentItemViewModel selected = EquipmentList.FirstOrDefault(p => p.Meta.Part == meta.Part) ?? EquipmentList.FirstOrDefault();
            OnClickEquipment(selected);
        }

        NetworkFactory.SendOperationEvent(OperationEventCode.角色_装备_列表, new object[] { 123 });
    }

    protected override void OnShowFinished() { }

    protected override void OnHideStart() { }

    protected override void OnHideFinished() { }

    /// <summary>
    /// Sends only the selected part's code; the server reply is not handled in this class.
    /// </summary>
    public void 保存属性()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.角色_装备_保存属性, new object[] { (byte)_selectedEquipment.Meta.Part });
    }

    public int Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value, "Id"); }
    }

    public int TargetGold
    {
        get { return _targetGold; }
        set { SetProperty(ref _targetGold, value, "TargetGold"); }
    }

    public Color GoldColor
    {
        get { return _goldColor; }
        set { SetProperty(ref _goldColor, value, "GoldColor"); }
    }

    public bool Selected
    {
        get { return _selected; }
        set { SetProperty(ref _selected, value, "Selected"); }
    }

    public bool CanRefine
    {
        get { return _canRefine; }
        set { SetProperty(ref _canRefine, value, "CanRefine"); }
    }

    public bool HasUnsaved
    {
        get { return _hasUnsaved; }
        set { SetProperty(ref _hasUnsaved, value, "HasUnsaved"); }
    }

    public ObservableList<GainItemViewModel> RefineGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<GainItemViewModel> UnsavedGain { get; set; } = new ObservableList<GainItemViewModel>();

    public int Level
    {
        get { return _level; }
        set { SetProperty(ref _level, value, "Level"); }
    }

    public int NextLevel
    {
        get { return _nextLevel; }
        set { SetProperty(ref _nextLevel, value, "NextLevel"); }
    }

    public string Name
    {
        get { return _name; }
        set { SetProperty(ref _name, value, "Name"); }
    }
    public string Sprite
    {
        get { return _sprite; }
        set { SetProperty(ref _sprite, value, "Sprite"); }
    }

    /// <summary>
    /// Clears Selected on every entry before setting it on vm, so at most one entry is selected. It
    /// stores vm for save and refine, and stores its metadata in UiState so the detail view and the
    /// next show start from this part. SetMeta refreshes Id, Level, Name and Sprite and clears
    /// HasUnsaved until the requirements reply sets it again.
    /// </summary>
    protected void OnClickEquipment(EquipmentItemViewModel vm)
    {
        foreach (EquipmentItemViewModel item in EquipmentList)
        {
            item.Selected = false;
        }

        vm.Selected = true;

        _selectedEquipment = vm;
        UiState.SelectedPlayerEquipment = vm.Meta;

        SetMeta(vm.Meta);

        // 请求装备属性
        NetworkFactory.SendOperationEvent(OperationEventCode.角色_装备_炼化需求, new object[] { (byte)_selectedEquipment.Part });
    }


    /// <summary>
    /// Sends the part code together with EnhanceRefine, so the advanced flag is read at the moment
    /// of sending, as last set by 设置高级炼化.
    /// </summary>
    public void 炼化装备()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.角色_装备_炼化_v100, new object[] { (byte)_selectedEquipment.Meta.Part, EnhanceRefine });
    }

    public void 设置高级炼化(bool result)
    {
        EnhanceRefine = result;
    }

    public bool EnhanceRefine
    {
        get { return _enhanceRefine; }
        set { SetProperty(ref _enhanceRefine, value, "EnhanceRefine"); }
    }

    public ICommand ClickPropMeta1
    {
        get { return _clickPropMeta1; }
        set { SetProperty(ref _clickPropMeta1, value, "ClickPropMeta1"); }
    }
    public ICommand ClickPropMeta2
    {
        get { return _clickPropMeta2; }
        set { SetProperty(ref _clickPropMeta2, value, "ClickPropMeta2"); }
    }

    public Color TextColor1
    {
        get { return _textColor1; }
        set { SetProperty(ref _textColor1, value, "TextColor1"); }
    }

    public Color TextColor2
    {
        get { return _textColor2; }
        set { SetProperty(ref _textColor2, value, "TextColor2"); }
    }

    public int RealAmount1
    {
        get { return _realAmount1; }
        set { SetProperty(ref _realAmount1, value, "RealAmount1"); }
    }
    public int RealAmount2
    {
        get { return _realAmount2; }
        set { SetProperty(ref _realAmount2, value, "RealAmount2"); }
    }

    /// <summary>
    /// Opens the equipment library for _meta, titled with the hero name and part in orange rich
    /// text; SetMeta must have run first.
    /// </summary>
    void ClickCurrent()
    {
        视图_装备库.Show($"<color=orange>{HeroManager.HeroName}</color>的<color=orange>{_meta.Part}</color>", _meta, ObjectId.Empty);
    }

    /// <summary>
    /// Only copies fields and clears HasUnsaved; no request is sent from here.
    /// </summary>
    public void SetMeta(EquipmentObject meta)
    {
        _meta = meta;

        Id = _meta.Id;
        Level = _meta.Level;
        Name = _meta.Name;
        Sprite = _meta.Icon;
        HasUnsaved = false;
    }

    public ICommand ClickCommand
    {
        get { return _clickCommand; }
        set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
    }

    public ICommand ClickEquipmentMeta
    {
        get { return _clickEquipmentMeta; }
        set { SetProperty(ref _clickEquipmentMeta, value, "ClickEquipmentMeta"); }
    }
}
