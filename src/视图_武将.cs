/*
 * Drives a bindable panel for a list of owned units. Network sub-events fill ViewModelList, and
 * picking an entry through OnClickItem marks it selected, stores it in _selectedViewModel and
 * UiState, and requests its details and equipment. The replies arrive in 武将_详情, which hands them
 * to UpdateInfo to fill stats, progress bars, spells and gains, and in 武将_装备_列表, which fills the
 * equipment slots built in OnStart. Action methods such as 删除武将 or SetAnimalActive only send
 * requests; the shown state changes when the matching sub-event comes back. Handlers are added in
 * OnEnable and removed in OnDisable, so the panel reacts to replies only while enabled.
 */
using Assets.Scripts;
using Assets.Scripts.视图;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class 视图_武将 : BaseViewModel<视图_武将>
{
    public void 武将改名()
    {
        视图_武将_改名.Show();
    }

    private int _hash;

    #region INotifyPropertyChanged

    private ObjectId _id;
    private ICommand _clickCommand;
    private bool _isFollow;
    private bool _active;
    private string _animalName;
    private string _modelName;
    private int _animalType;
    private int _level;
    private long _exp;
    private long _expMax;
    private Byte _mapId;
    private int _ap;
    private int _mp;
    private int _hp;
    private int _sp;
    private int _hpMax;
    private int _mpMax;
    private int _df;
    private int _mf;
    private float _expProgress;
    private float _hpProgress;
    private float _mpProgress;
    private int _star;
    private int _fragment;
    private string _sprite;
    private int _fragmentConsume;
    private Color _color;
    private AnimalQualityTypeCode _quality;
    private float _阵营加成;
    private int _animalPower;
    private AnimalPageTab _pageTab;

    /// <summary>
    /// The entry whose details are shown. OnClickItem sets it, the action methods read its Id, and
    /// the list handler uses it to keep the same entry selected after a refresh. It keeps its old
    /// value if a new list no longer contains that entry.
    /// </summary>
    public AnimalItemViewModel _selectedViewModel { get; set; }

    #endregion

    /// <summary>
    /// Each listener added here is removed with the same handler in OnDisable; both lists must stay
    /// paired, or a disabled panel keeps receiving events.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.列表_动物, 武将_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.删除_动物, 武将_删除);
        NetworkFactory.AddSubEventListener(SubEventCode.添加_动物, 武将_添加);
        NetworkFactory.AddSubEventListener(SubEventCode.详情_动物, 武将_详情);
        NetworkFactory.AddSubEventListener(SubEventCode.设置_参战, 武将_设置参战);
        NetworkFactory.AddSubEventListener(SubEventCode.设置_跟随, 武将_设置跟随);
        NetworkFactory.AddSubEventListener(SubEventCode.获取装备栏, 武将_装备_列表);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.列表_动物, 武将_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.删除_动物, 武将_删除);
        NetworkFactory.RemoveSubEventListener(SubEventCode.添加_动物, 武将_添加);
        NetworkFactory.RemoveSubEventListener(SubEventCode.详情_动物, 武将_详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.设置_参战, 武将_设置参战);
        NetworkFactory.RemoveSubEventListener(SubEventCode.设置_跟随, 武将_设置跟随);
        NetworkFactory.RemoveSubEventListener(SubEventCode.获取装备栏, 武将_装备_列表);
    }
    #region 网络事件
    /// <summary>
    /// Fills the equipment slots from a list of dictionaries keyed 1 to 4 (part, level, health,
    /// magic).
    /// </summary>
    private void 武将_装备_列表(EventData response)
    {
        // Clears every slot first, so a part missing from the reply shows as empty instead of
        // keeping the previous entry's item.
        foreach (var item in EquipmentList)
        {
            item.Reset();
        }
        GameUtils.TryReadDic(response.Parameters, 1, out IList list);
        foreach (Dictionary<byte, object> obj in list)
        {
            GameUtils.TryReadDic(obj, 1, out Hope.Common.Model.EquipmentPartTypeCode part);
            GameUtils.TryReadDic(obj, 2, out byte level);
            GameUtils.TryReadDic(obj, 3, out short health);
            GameUtils.TryReadDic(obj, 4, out short magic);
            // Slots exist only for the parts created in OnStart; a part with no slot is skipped.
            var vm = EquipmentList.FirstOrDefault(p => p.Part == part);
            if (vm != null)
            {
                // The meta lookup needs both part and level to match and may yield null; the click
                // command built in OnStart ignores slots whose Meta is null.
                var meta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Part == vm.Part && p.Level == level);
                vm.SetMeta(meta, health, magic);
            }
        }
    }

    /// <summary>
    /// Applies the reply to a SetAnimalActive request.
    /// </summary>
    private void 武将_设置参战(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id);
        GameUtils.TryReadDic(response.Parameters, 2, out bool active);
        // Clears the flag on every entry before setting the one named in the reply, so at most one
        // entry is left with Active true.
        foreach (var item in ViewModelList)
        {
            item.Active = false;
        }
        var vm = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (vm != null)
        {
            vm.Active = active;
        }
        // Comparing y to x puts true before false, e.g. [false, true, false] becomes [true, false,
        // false], moving the active entry to the top.
        ViewModelList.Sort((x, y) =>
        {
            return y.Active.CompareTo(x.Active);
        });
        // The panel's own Active takes the reply value even when the id differs from the entry
        // being shown.
        Active = active;
    }

    private void 武将_设置跟随(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id);
        GameUtils.TryReadDic(response.Parameters, 2, out bool active);
        // Only the shown entry carries IsFollow, so replies for other ids change nothing.
        if (Id == id)
        {
            IsFollow = active;
        }
    }

    /// <summary>
    /// A reply without an id is dropped before the list is touched.
    /// </summary>
    private void 武将_删除(EventData response)
    {
        if (!GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id))
        {
            return;
        }
        var vm = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (vm != null)
        {
            ViewModelList.Remove(vm);
        }
        // Selects the first remaining entry. If the list is now empty, OnClickItem receives null
        // and only clears the selection flags.
        _selectedViewModel = ViewModelList.FirstOrDefault();
        OnClickItem(_selectedViewModel);
    }

    private void 武将_添加(EventData response)
    {
        // An addition is not inserted locally; a full list request is sent and 武将_列表 rebuilds
        // everything.
        NetworkFactory.SendOperationEvent(OperationEventCode.列表_动物, new object[] { _hash });
    }

    private void 武将_详情(EventData response)
    {
        // UpdateInfo runs only when the reply carries an Id.
        if (GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Id, out ObjectId id))
        {
            UpdateInfo(response.Parameters);
        }
    }

    /// <summary>
    /// Rebuilds ViewModelList from parameter 1 of the reply and then restores a selection.
    /// </summary>
    private void 武将_列表(EventData response)
    {
        GameLog.Info("武将列表");
        ViewModelList.Clear();
        var list = (IList)response.Parameters[1];
        foreach (Dictionary<byte, object> dic in list)
        {
            GameUtils.TryReadDic(dic, (byte)ParameterCode.Id, out ObjectId id);
            AnimalItemViewModel vm = new AnimalItemViewModel(id);
            // vm is declared inside the loop, so each command captures its own entry.
            vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
            vm.Update(dic);
            ViewModelList.Add(vm);
        }
        // Same ordering as in 武将_设置参战: active entries first.
        ViewModelList.Sort((x, y) =>
        {
            return y.Active.CompareTo(x.Active);
        });
        // Keeps the earlier selection by Id, or takes the first entry when nothing was selected.
        // If the earlier entry is gone, nothing is selected and no detail request is sent.
        AnimalItemViewModel viewModel = null;
        if (_selectedViewModel != null)
        {
            viewModel = ViewModelList.FirstOrDefault(p => p.Id == _selectedViewModel.Id);
        }
        else
        {
            viewModel = ViewModelList.FirstOrDefault();
        }
        if (viewModel != null)
        {
            OnClickItem(viewModel);
        }
    }
    #endregion

    /// <summary>
    /// Expects a current selection; its name and Id are passed to the bag view.
    /// </summary>
    public void 添加经验值()
    {
        视图_武将背包.Show($"武将<color=orange>{_selectedViewModel.AnimalName}</color>可用的", "<color=orange>武将经验丹</color>",
            "武将经验丹", _selectedViewModel.Id);
    }

    private void OnAnimalUpdated(EventData eventData)
    {
        if (_selectedViewModel != null)
        {
            var vm = ViewModelList.FirstOrDefault(p => p.Id == _selectedViewModel.Id);
            OnClickItem(vm);
        }
    }

    public void 删除武将()
    {
        // 删除武将, 献祭武将 and 武将升星 only send the request with the selected Id; the list changes only
        // when a reply event arrives.
        NetworkFactory.SendOperationEvent(OperationEventCode.删除_动物, _selectedViewModel.Id);
    }

    public void 献祭武将()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.动物_献祭, _selectedViewModel.Id);
    }

    public void 武将升星()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.动物_升星, _selectedViewModel.Id);
    }


    private void OnTestAdd(OperationResponse response)
    {

    }

    /// <summary>
    /// Relies on UiState.SelectedAnimal, which OnClickItem sets, for the title and the Id passed to
    /// the equipment view.
    /// </summary>
    protected void OnClickEquipment(EquipmentItemViewModel vm)
    {
        Debug.LogFormat("你点击了 {0}", vm.Meta.Name);
        UiState.SelectedAnimalEquipment = vm.Meta;
        视图_装备库.Show($"武将<color=orange>{UiState.SelectedAnimal.AnimalName}</color>的<color=orange>{vm.Meta.Part}</color>", vm.Meta, UiState.SelectedAnimal.Id);
    }

    /// <summary>
    /// SetAnimalActive and SetAnimalFollow send requests only; Active and IsFollow change when
    /// 武将_设置参战 or 武将_设置跟随 handles the reply.
    /// </summary>
    public void SetAnimalActive(bool isActive)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.设置_参战, _selectedViewModel.Id, isActive);
    }
    public void SetAnimalFollow(bool isFollow)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.设置_跟随, _selectedViewModel.Id, isFollow);
    }
    private void OnAnimalList(OperationResponse response)
    {

    }

    /// <summary>
    /// The only place a selection is made. The two requests it sends are answered through 武将_详情 and
    /// 武将_装备_列表.
    /// </summary>
    private void OnClickItem(AnimalItemViewModel vm)
    {
        // Flags are cleared before the null check, so passing null deselects every entry while
        // _selectedViewModel keeps its value.
        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }
        if (vm == null)
        {
            return;
        }
        vm.Selected = true;
        _selectedViewModel = vm;
        UiState.SelectedAnimal = vm;

        NetworkFactory.SendOperationEvent(OperationEventCode.详情_动物, vm.Id);
        NetworkFactory.SendOperationEvent(OperationEventCode.获取装备栏, _selectedViewModel.Id);
        Debug.Log("点击了 " + _selectedViewModel.Id);
    }

    #region Unity生命周期

    protected override void OnStart()
    {
        EquipmentList.Clear();
        // Builds one slot per value of EquipmentPartTypeCode; 武将_装备_列表 only fills these slots and
        // never adds new ones.
        Array arraies = Enum.GetValues(typeof(Hope.Common.Model.EquipmentPartTypeCode));
        foreach (Hope.Common.Model.EquipmentPartTypeCode p in arraies)
        {
            var vm = new EquipmentItemViewModel(p);
            // Empty slots have no Meta, so clicking them does nothing.
            vm.ClickCommand = new DelegateCommand(() => { if (vm.Meta != null) OnClickEquipment(vm); });
            EquipmentList.Add(vm);
        }
    }

    protected override void OnShowStart()
    {
        // Asks for the list each time the panel is shown. With a selection kept from an earlier
        // showing, its details and equipment are requested at once rather than after the list
        // reply.
        NetworkFactory.SendOperationEvent(OperationEventCode.列表_动物, _hash);
        if (_selectedViewModel != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.详情_动物, _selectedViewModel.Id);
            NetworkFactory.SendOperationEvent(OperationEventCode.获取装备栏, _selectedViewModel.Id);
        }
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

    #endregion
    /// <summary>
    /// Stores the last Ap, Sp and HpMax seen for each entry, keyed by id, so UpdateInfo can report
    /// the change between two detail replies.
    /// </summary>
    private Dictionary<ObjectId, AnimalAlertInfo> _animalAlertInfoList = new Dictionary<ObjectId, AnimalAlertInfo>();
    class AnimalAlertInfo
    {
        public ObjectId AnimalId;
        public string AnimalName;
        public int HpMax;
        public int Sp;
        public int Ap;
    }
    /// <summary>
    /// Applies one detail reply to the bound properties, the alert cache and the spell and gain
    /// lists.
    /// </summary>
    public void UpdateInfo(Dictionary<byte, object> dic)
    {
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Id, out ObjectId id);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Level, out int level);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Type, out short animalTypeId);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Name, out string name);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Exp, out long exp);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.ExpMax, out long expMax);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Star, out byte star);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Fragment, out int fragment);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.IsActive, out bool active);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.FragmentConsume, out int fragmentConsume);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Follow, out bool isFollow);
        GameUtils.TryReadDic(dic, (byte)ParameterCode.Power, out int animalPower);
        // Id is set before the alert cache is used below, because the cache is keyed by _id, the
        // field behind Id.
        Id = id;
        IsFollow = isFollow;
        // Hp, HpMax, Mp and MpMax change only when the reply has an attribute block; otherwise the
        // progress bars below use the previous values.
        if (GameUtils.TryReadDic(dic, (byte)ParameterCode.Attribute, out CreatureAttribute info))
        {

            Ap = info.Ap;
            Sp = info.Sp;
            Hp = info.Hp;
            HpMax = info.HpMax;
            Mp = info.Mp;
            MpMax = info.MpMax;
            Df = info.Df;
            Mf = info.Mf;

            // Example: Ap 100 is stored on first sight; a later reply with Ap 120 shows a message
            // from 100 to 120 and stores 120. AnimalName in the cache keeps the name from the
            // first reply.
            if (_animalAlertInfoList.TryGetValue(_id, out AnimalAlertInfo oldInfo))
            {
                if (oldInfo.Ap != Ap)
                {
                    视图_属性提升提示.ShowMessage($"武将<color=orange>{oldInfo.AnimalName}</color>伤害", oldInfo.Ap, Ap, false);
                    oldInfo.Ap = Ap;
                }
                if (oldInfo.Sp != Sp)
                {
                    视图_属性提升提示.ShowMessage($"武将<color=orange>{oldInfo.AnimalName}</color>速度", oldInfo.Sp, Sp, false);
                    oldInfo.Sp = Sp;
                }
                if (oldInfo.HpMax != HpMax)
                {
                    视图_属性提升提示.ShowMessage($"武将<color=orange>{oldInfo.AnimalName}</color>血量", oldInfo.HpMax, HpMax, false);
                    oldInfo.HpMax = HpMax;
                }
            }
            else
            {
                // The first reply for an id only seeds the cache, so no message appears then.
                _animalAlertInfoList.Add(_id, new AnimalAlertInfo()
                {
                    AnimalId = _id,
                    HpMax = HpMax,
                    Sp = Sp,
                    Ap = Ap,
                    AnimalName = name
                });
            }
        }
        // Copies the level onto the list entry too, which 点击技能洗练按钮 checks through
        // _selectedViewModel.
        var animalItem = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (animalItem != null)
        {
            animalItem.Level = level;
        }
        Level = level;
        AnimalType = animalTypeId;
        AnimalName = name;
        Level = level;
        Exp = exp;
        ExpMax = expMax;
        // The 1f factor forces float division: Exp 50 and ExpMax 200 give 0.25, where whole-number
        // division would give 0.
        ExpProgress = 1f * Exp / ExpMax;
        HpProgress = 1f * Hp / HpMax;
        MpProgress = 1f * Mp / MpMax;

        // Both spell lists are emptied for every reply. RandomSpells is refilled from the reply
        // and FixSpells from the meta table by star.
        FixSpells.Clear();
        RandomSpells.Clear();
        if (GameUtils.TryReadDic(dic, (byte)ParameterCode.SpellLevel, out IList spells))
        {
            foreach (ByteItem item in spells)
            {
                // Spells whose id is not in the meta table are skipped.
                var spellMeta = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                if (spellMeta == null)
                {
                    continue;
                }
                var spell = new AnimalSpellViewModel(item.Id)
                {
                    Level = item.V,
                    Sprite = spellMeta.Icon
                };
                spell.ClickCommand = new DelegateCommand(() => OnClickSpell(spell));
                RandomSpells.Add(spell);
            }
        }
        GainList.Clear();
        if (GameUtils.TryReadDic(dic, (byte)ParameterCode.GainIdList, out IList gainList))
        {
            foreach (IntItem item in gainList)
            {
                var gainId = item.Id;
                var Gainvalue = item.V;
                var showGainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == gainId);
                if (showGainMeta == null)
                {
                    continue;
                }
                // Gains with no meta, or whose DisplayName equals the literal compared here, are
                // left out of GainList.
                if (showGainMeta.DisplayName != "未知")
                {
                    GainList.Add(new GainItemViewModel(showGainMeta, Gainvalue));
                }
            }
        }
        Star = star;
        Fragment = fragment;
        FragmentConsume = fragmentConsume;
        // FirstOrDefault can return null for a type id missing from the meta table; then only the
        // values from the response are applied.
        var animalMeta = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == animalTypeId);
        // In this case Sprite, ModelName, Quality and Color keep the values from the previous
        // entry, and FixSpells stays empty.
        if (animalMeta == null)
        {
            Active = active;
            AnimalPower = animalPower;
            return;
        }

        var model = animalMeta.PrefabModel;

        Sprite = model.IconPrefab;
        ModelName = animalMeta.PrefabModel.Name;
        Active = active;
        List<ByteItem> items = new List<ByteItem>(); ;
        // Picks the meta list for the current star. A Star outside 0 to 5 leaves items as the new
        // empty list, so no fixed spells are added.
        if (Star == 0)
            items = animalMeta.Star0;
        else if (Star == 1)
            items = animalMeta.Star1;
        else if (Star == 2)
            items = animalMeta.Star2;
        else if (Star == 3)
            items = animalMeta.Star3;
        else if (Star == 4)
            items = animalMeta.Star4;
        else if (Star == 5)
            items = animalMeta.Star5;
        foreach (var bi in items)
        {
            var spell = new AnimalSpellViewModel(bi.Id)
            {
                Level = bi.V
            };
            spell.ClickCommand = new DelegateCommand(() => OnClickSpell(spell));
            FixSpells.Add(spell);
        }
        this.阵营加成 = 33f;
        Quality = animalMeta.Quality;
        Color = GameManager.Instance.GetCountryColor(animalMeta.Country);
        AnimalPower = animalPower;
    }

    private void OnClickSpell(AnimalSpellViewModel vm)
    {
        UiState.SelectedAnimalSpell = vm;
        视图_武将技能介绍.Show();
    }

    #region View binding

    /// <summary>
    /// Each bindable property stores its value through SetProperty with its own name, which the
    /// binding layer uses to update the view.
    /// </summary>
    public ObjectId Id
    {
        get => _id;
        set => this.SetProperty(ref this._id, value, nameof(this.Id));
    }

    public ICommand ClickCommand
    {
        get => _clickCommand;
        set => this.SetProperty(ref this._clickCommand, value, nameof(this.ClickCommand));
    }

    public bool IsFollow
    {
        get => _isFollow;
        set => this.SetProperty(ref this._isFollow, value, nameof(this.IsFollow));
    }

    public bool Active
    {
        get => _active;
        set => this.SetProperty(ref this._active, value, nameof(this.Active));
    }

    public ObservableList<AnimalItemViewModel> ViewModelList { get; set; } = new ObservableList<AnimalItemViewModel>();
    public string AnimalName
    {
        get => _animalName;
        set => this.SetProperty(ref this._animalName, value, nameof(this.AnimalName));
    }

    public string ModelName
    {
        get => _modelName;
        set => this.SetProperty(ref this._modelName, value, nameof(this.ModelName));
    }

    public int AnimalType
    {
        get => _animalType;
        set => this.SetProperty(ref this._animalType, value, nameof(this.AnimalType));
    }

    public int Level
    {
        get => _level;
        set => this.SetProperty(ref this._level, value, nameof(this.Level));
    }

    public long Exp
    {
        get => _exp;
        set => this.SetProperty(ref this._exp, value, nameof(this.Exp));
    }

    public long ExpMax
    {
        get => _expMax;
        set => this.SetProperty(ref this._expMax, value, nameof(this.ExpMax));
    }

    public byte MapId
    {
        get => _mapId;
        set => this.SetProperty(ref this._mapId, value, nameof(this.MapId));
    }

    public int Ap
    {
        get => _ap;
        set => this.SetProperty(ref this._ap, value, nameof(this.Ap));
    }

    public int Mp
    {
        get => _mp;
        set => this.SetProperty(ref this._mp, value, nameof(this.Mp));
    }

    public int Hp
    {
        get => _hp;
        set => this.SetProperty(ref this._hp, value, nameof(this.Hp));
    }

    public int Sp
    {
        get => _sp;
        set => this.SetProperty(ref this._sp, value, nameof(this.Sp));
    }

    public int HpMax
    {
        get => _hpMax;
        set => this.SetProperty(ref this._hpMax, value, nameof(this.HpMax));
    }

    public int MpMax
    {
        get => _mpMax;
        set => this.SetProperty(ref this._mpMax, value, nameof(this.MpMax));
    }

    public int Df
    {
        get => _df;
        set => this.SetProperty(ref this._df, value, nameof(this.Df));
    }

    public int Mf
    {
        get => _mf;
        set => this.SetProperty(ref this._mf, value, nameof(this.Mf));
    }

    public float ExpProgress
    {
        get => _expProgress;
        set => this.SetProperty(ref this._expProgress, value, nameof(this.ExpProgress));
    }

    public float HpProgress
    {
        get => _hpProgress;
        set => this.SetProperty(ref this._hpProgress, value, nameof(this.HpProgress));
    }

    public float MpProgress
    {
        get => _mpProgress;
        set => this.SetProperty(ref this._mpProgress, value, nameof(this.MpProgress));
    }

    public int Star
    {
        get => _star;
        set => this.SetProperty(ref this._star, value, nameof(this.Star));
    }

    public int Fragment
    {
        get => _fragment;
        set => this.SetProperty(ref this._fragment, value, nameof(this.Fragment));
    }

    public string Sprite
    {
        get => _sprite;
        set => this.SetProperty(ref this._sprite, value, nameof(this.Sprite));
    }

    public int FragmentConsume
    {
        get => _fragmentConsume;
        set => this.SetProperty(ref this._fragmentConsume, value, nameof(this.FragmentConsume));
    }

    public Color Color
    {
        get => _color;
        set => this.SetProperty(ref this._color, value, nameof(this.Color));
    }

    public AnimalQualityTypeCode Quality
    {
        get => _quality;
        set => this.SetProperty(ref this._quality, value, nameof(this.Quality));
    }

    public float 阵营加成
    {
        get => _阵营加成;
        set => this.SetProperty(ref this._阵营加成, value, nameof(this.阵营加成));
    }

    public int AnimalPower
    {
        get => _animalPower;
        set => this.SetProperty(ref this._animalPower, value, nameof(this.AnimalPower));
    }

    public ObservableList<AnimalSpellViewModel> FixSpells { get; } =
        new ObservableList<AnimalSpellViewModel>();

    public ObservableList<AnimalSpellViewModel> RandomSpells { get; } =
        new ObservableList<AnimalSpellViewModel>();

    public ObservableList<GainItemViewModel> GainList { get; } =
        new ObservableList<GainItemViewModel>();

    public ObservableList<EquipmentItemViewModel> EquipmentList { get; set; } =
        new ObservableList<EquipmentItemViewModel>();

    #endregion
    /// <summary>
    /// Returns quietly when nothing is selected.
    /// </summary>
    public void 点击技能洗练按钮()
    {
        if (_selectedViewModel == null)
        {
            return;
        }
        // The level comes from the list entry, which UpdateInfo keeps current; levels 29 and below
        // show a message and stop.
        if (_selectedViewModel.Level < 30)
        {
            视图_冒泡消息.ShowMessage("武将30级后开启洗练技能");
            return;
        }
        GraphNodeLoader.LoadNode("武将", "技能洗练");

    }

    public enum AnimalPageTab : byte
    {
        属性,
        技能
    }
    public AnimalPageTab PageTab
    {
        get => _pageTab;
        set => this.SetProperty(ref _pageTab, value, nameof(this.PageTab));
    }
    /// <summary>
    /// Enum.TryParse also accepts numeric text, so "1" selects 技能. Any text it cannot parse falls
    /// back to 属性.
    /// </summary>
    public void ClickAnimalPageTab(string tabName)
    {
        if (Enum.TryParse(tabName, out AnimalPageTab result))
        {
            PageTab = result;
        }
        else
        {
            PageTab = AnimalPageTab.属性;
        }
    }
}
