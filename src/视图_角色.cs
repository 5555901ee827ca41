/*
 * Holds the bindable state for a character panel and keeps it in step with server events. While
 * the component is enabled, the handlers registered in OnEnable copy event parameters into
 * properties, derive progress ratios and rebuild the spell, equipment and gain lists; OnDisable
 * removes the same handlers. Each time the view is shown, OnShowStart requests detail and
 * equipment data and passes the _updatedAt timestamp that the last 角色_详情 event stored.
 * EquipmentList slots are built once in OnStart and later reset and refilled in place, while the
 * other lists are cleared and rebuilt on each event. The public methods send operations or open
 * other views.
 */
using System;
using ExitGames.Client.Photon;
using Peppermint.DataBinding;
using UnityEngine;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using System.Collections.Generic;
using System.Collections;
using Hope.Common.Model;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.视图;

public class 视图_角色 : BaseViewModel<视图_角色>
{
    /// <summary>
    /// Backing field for HasUnsaved, which On角色_天赋_获取 sets from the count of the unsaved list it
    /// receives.
    /// </summary>
    private bool _hasUnsaved;
    /// <summary>
    /// Taken from key 16 of the detail event and sent with both requests in OnShowStart; it stays
    /// DateTime.MinValue until the first detail event arrives.
    /// </summary>
    private DateTime _updatedAt = DateTime.MinValue;

    public void 角色改名()
    {
        视图_角色_改名.Show();
    }
    private void OnEnable()
    {
        // Each handler added here is removed in OnDisable with the same delegate, so a disabled
        // panel stops receiving these updates.
        NetworkFactory.AddSubEventListener(SubEventCode.角色_详情, 角色_详情);
        NetworkFactory.AddSubEventListener(SubEventCode.角色_装备_列表, 角色_装备_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.角色_经验值, 角色_经验值);
        NetworkFactory.AddSubEventListener(SubEventCode.角色_血量更新, On角色_血量更新);
        NetworkFactory.AddSubEventListener(SubEventCode.角色_法量更新, On角色_法量更新);
        NetworkFactory.AddSubEventListener(SubEventCode.角色_天赋_获取, On角色_天赋_获取);
    }

    private void 角色_经验值(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out long exp);
        GameUtils.TryReadDic(response.Parameters, 2, out long expMax);
        Exp = exp;
        ExpMax = expMax;
        // The cast to float forces float division: exp 50 of expMax 200 gives 0.25, where integer
        // division would give 0. An expMax of 0 gives infinity or NaN rather than an exception.
        ExpProgress = Exp / (float)ExpMax;
    }
    private void OnDisable()
    {
        // This list must match OnEnable code for code and handler for handler; a pair left out
        // here would keep firing after the panel is disabled.
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_详情, 角色_详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_装备_列表, 角色_装备_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_经验值, 角色_经验值);
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_血量更新, On角色_血量更新);
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_法量更新, On角色_法量更新);
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_天赋_获取, On角色_天赋_获取);
    }

    public bool HasUnsaved
    {
        get { return _hasUnsaved; }
        set { SetProperty(ref _hasUnsaved, value); }
    }

    // 随机技能
    public ObservableList<AnimalSpellViewModel> RandomSpells { get; } = new ObservableList<AnimalSpellViewModel>();
    // 未保存的随机技能
    public ObservableList<AnimalSpellViewModel> UnsavedRandomSpells { get; } = new ObservableList<AnimalSpellViewModel>();

    /// <summary>
    /// Rebuilds both spell lists from the response. Key 1 holds the current entries and key 2 the
    /// unsaved ones, each a ByteItem whose Id is looked up in the SpellObject table and whose V
    /// becomes the level. maxSpell and needAmount are only logged.
    /// </summary>
    private void On角色_天赋_获取(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList currentSpellDicList); // currentList
        GameUtils.TryReadDic(response.Parameters, 2, out IList unsavedDicList); // unsavedList
        GameUtils.TryReadDic(response.Parameters, 3, out byte maxSpell); // 当前可以存几个技能
        GameUtils.TryReadDic(response.Parameters, 4, out short needAmount); // 洗练需要的数量
        Debug.LogFormat("天赋: currentSpellDicList={0},unsavedDicList={1},maxSpell={2},needAmount={3}", currentSpellDicList.Count, unsavedDicList.Count, maxSpell, needAmount);


        RandomSpells.Clear();
        // Entries whose Id has no SpellObject row are dropped, so RandomSpells can be shorter than
        // the list received. The foreach cast throws if an element is not a ByteItem.
        foreach (ByteItem pair in currentSpellDicList)
        {
            SpellObject meta = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == pair.Id);
            if (meta == null) continue;

            AnimalSpellViewModel spell = new AnimalSpellViewModel(pair.Id);
            spell.Level = pair.V;
            spell.Sprite = meta.Icon;

            // The lambda captures the spell declared in this iteration, so each command opens its
            // own entry.
            spell.ClickCommand = new DelegateCommand(() => OnClickSpell(spell));

            RandomSpells.Add(spell);
        }

        UnsavedRandomSpells.Clear();
        foreach (ByteItem pair in unsavedDicList)
        {
            SpellObject meta = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == pair.Id);
            if (meta == null) continue;

            AnimalSpellViewModel spell = new AnimalSpellViewModel(pair.Id);
            spell.Level = pair.V;
            spell.Sprite = meta.Icon;

            spell.ClickCommand = new DelegateCommand(() => OnClickSpell(spell));

            UnsavedRandomSpells.Add(spell);
        }


        // This uses the raw count from before unknown ids are filtered out, so HasUnsaved can be
        // true while UnsavedRandomSpells is empty.
        if (unsavedDicList.Count > 0)
        {
            HasUnsaved = true;
        }
        else
        {
            HasUnsaved = false;
        }
    }
    private void OnClickSpell(AnimalSpellViewModel vm)
    {
        // The selection is set before Show, so it is already in UiState when the view opens.
        UiState.SelectedAnimalSpell = vm;
        视图_武将技能介绍.Show();
    }



    private void On角色_血量更新(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out int hp);
        GameUtils.TryReadDic(response.Parameters, 2, out int hpMax);

        Hp = hp;
        HpMax = hpMax;
        // Float division as in 角色_经验值: hp 30 of hpMax 120 gives 0.25. Assigning HpMax above also
        // runs its setter's ShowMessage call.
        HpProgress = Hp / (float)HpMax;
    }
    private void On角色_法量更新(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out int mp);
        GameUtils.TryReadDic(response.Parameters, 2, out int mpMax);

        Mp = mp;
        MpMax = mpMax;
        MpProgress = Mp / (float)MpMax;
    }
    private void 角色_装备_列表(EventData response)
    {
        // Every slot is reset first, so a part that is missing from the response ends up reset
        // instead of keeping its old data.
        foreach (EquipmentItemViewModel vm in EquipmentList)
        {
            vm.Reset();
        }
        GameUtils.TryReadDic(response.Parameters, 1, out IList equipmentsDic);
        // Each element must be a Dictionary<byte, object> with the part at key 1, the level at key
        // 2, and two shorts at keys 3 and 4 that go to SetMeta.
        foreach (Dictionary<byte, object> d in equipmentsDic)
        {
            GameUtils.TryReadDic(d, 1, out EquipmentPartTypeCode part);
            GameUtils.TryReadDic(d, 2, out byte level);
            GameUtils.TryReadDic(d, 3, out short strong);
            GameUtils.TryReadDic(d, 4, out short seal);

            // Only parts that have a slot from OnStart are updated. The meta row must match both
            // part and level, so level 3 picks that part's level-3 row. When no row matches, meta
            // is null and is passed to SetMeta as is.
            var vm = EquipmentList.FirstOrDefault(p => p.Part == part);
            if (vm != null)
            {
                var meta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Part == vm.Part && p.Level == level);
                vm.SetMeta(meta, strong, seal);
            }
        }
    }

    public void 开始洗练()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.开始洗练);
    }

    public void 保存新技能()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.保存新技能);
    }
    private void OnPlayerUpdated(EventData eventData)
    {

    }

    /// <summary>
    /// Copies a full character snapshot into the bound properties, then rebuilds Spells and
    /// GainList. Key 16 is read straight into _updatedAt, so the next OnShowStart sends it back.
    /// </summary>
    private void 角色_详情(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 0, out ObjectId _id);
        GameUtils.TryReadDic(response.Parameters, 1, out int UserId);
        GameUtils.TryReadDic(response.Parameters, 25, out int _playerPower);
        GameUtils.TryReadDic(response.Parameters, 2, out int _playerId);
        GameUtils.TryReadDic(response.Parameters, 3, out string _playerName);
        GameUtils.TryReadDic(response.Parameters, 23, out string _playerTitle);
        GameUtils.TryReadDic(response.Parameters, 4, out byte _characterType);
        GameUtils.TryReadDic(response.Parameters, 5, out int _level);
        GameUtils.TryReadDic(response.Parameters, 6, out long _exp);
        GameUtils.TryReadDic(response.Parameters, 7, out long _expMax);
        GameUtils.TryReadDic(response.Parameters, 8, out byte _mapId);
        GameUtils.TryReadDic(response.Parameters, 9, out byte _x);
        GameUtils.TryReadDic(response.Parameters, 10, out byte _y);
        GameUtils.TryReadDic(response.Parameters, 16, out _updatedAt);
        GameUtils.TryReadDic(response.Parameters, 20, out int playerPower);
        GameUtils.TryReadDic(response.Parameters, 22, out int totalPower);
        // Key 13 carries a CreatureAttribute whose fields fill the combat stats below.
        GameUtils.TryReadDic(response.Parameters, 13, out CreatureAttribute ca);

        Id = _id;
        this.UserId = UserId;
        PlayerId = _playerId;
        PlayerName = _playerName;
        CharacterType = _characterType;
        Level = _level;
        Exp = _exp;
        ExpMax = _expMax;
        MapId = _mapId;
        X = _x;
        Y = _y;
        // A null or empty title is replaced with a fixed display string.
        if (string.IsNullOrEmpty(_playerTitle)) PlayerTitle = "未装备称谓";
        else PlayerTitle = _playerTitle;
        // The Ap, Sp and HpMax assignments each run a setter that calls 视图_属性提升提示.ShowMessage with
        // the old and new values.
        Ap = ca.Ap;
        Sp = ca.Sp;
        Hp = ca.Hp;
        HpMax = ca.HpMax;
        Mp = ca.Mp;
        MpMax = ca.MpMax;
        Df = ca.Df;
        Mf = ca.Mf;

        // Progress is derived only after both the current and the max values are set, using the
        // same float division as the update handlers.
        ExpProgress = Exp / (float)ExpMax;
        HpProgress = Hp / (float)HpMax;
        MpProgress = Mp / (float)MpMax;


        #region 技能
        Spells.Clear();
        // Spells always gets exactly two entries, ids 1 and 2, with text built from the index: i =
        // 2 gives 技能2 and 描述2. The character's own skill names go to Spell1Name and Spell2Name
        // instead.
        for (byte i = 1; i <= 2; i++)
        {
            var vm = new PlayerSpellViewModel(i);
            vm.Sprite = $"凝神剑";
            vm.SpellName = $"技能{i}";
            vm.SpellDesc = $"描述{i}";
            Spells.Add(vm);
        }
        // If no CharacterObject row matches _characterType, ModelName and the Spell1 and Spell2
        // fields keep their previous values.
        var ci = MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == _characterType);
        if (ci != null)
        {
            ModelName = ci.ModelMeta.Name;
            Spell1Name = ci.Skill1.Name;
            Spell2Name = ci.Skill2.Name;
            // The description tier depends on level: below 60 uses Level1, 60 to 89 uses Level2,
            // and 90 or above uses Level3. For example, level 75 reads Level2.
            if (Level < 60)
            {
                Spell1Desc = ci.Skill1.Level1;
                Spell2Desc = ci.Skill2.Level1;
            }
            else if (Level >= 60 && Level < 90)
            {
                Spell1Desc = ci.Skill1.Level2;
                Spell2Desc = ci.Skill2.Level2;
            }
            else
            {
                Spell1Desc = ci.Skill1.Level3;
                Spell2Desc = ci.Skill2.Level3;
            }
        }
        #endregion

        #region 战力
        TotalPower = totalPower;
        PlayerPower = playerPower;
        #endregion

        // The list is cleared before the read, so a response where the key 11 read returns false
        // leaves it empty.
        GainList.Clear();
        if (GameUtils.TryReadDic(response.Parameters, 11, out IList gainIntItemList))
        {
            foreach (IntItem pair in gainIntItemList)
            {
                // Ids are cast to byte to compare with GainObject.Id. Ids with no row, or whose
                // DisplayName equals "未知", are not added.
                byte gainId = (byte)pair.Id;
                int value = pair.V;
                GainObject item = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == gainId);
                if (item != null)
                {
                    if (item.DisplayName == "未知")
                    {
                        continue;
                    }
                    GainList.Add(new GainItemViewModel(item, value));
                }
            }
        }
    }
    public void 增加经验值()
    {
        视图_角色使用道具.Show(16);
    }
    public void 称谓()
    {
        视图_称谓.Show();
    }
    #region 技能
    public enum PlayerPageTab : byte
    {
        属性,
        技能,
        天赋
    }
    /// <summary>
    /// Bindable entry for one row of Spells. Id is a plain field set in the constructor and raises
    /// no change notification, while the three string properties notify bindings.
    /// </summary>
    public class PlayerSpellViewModel : BindableObject
    {
        public byte Id;
        private string _spellName;
        public string SpellName
        {
            get { return _spellName; }
            set { SetProperty(ref _spellName, value); }
        }
        private string _spellDesc;
        public string SpellDesc
        {
            get { return _spellDesc; }
            set { SetProperty(ref _spellDesc, value); }
        }
        private string _sprite;
        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }
        public PlayerSpellViewModel(byte id)
        {
            Id = id;
        }
    }
    #endregion
    #region 装备
    /// <summary>
    /// 装备列表
    /// </summary>
    public ObservableList<EquipmentItemViewModel> EquipmentList { get; set; } = new ObservableList<EquipmentItemViewModel>();

    /// <summary>
    /// Stores the clicked slot's meta in UiState, then opens the equipment library with a rich-text
    /// title naming the player and the part, and with ObjectId.Empty as the third argument.
    /// </summary>
    protected void OnClickEquipment(EquipmentObject meta)
    {
        UiState.SelectedPlayerEquipment = meta;
        视图_装备库.Show($"角色<color=orange>{PlayerName}</color>的<color=orange>{meta.Part}</color>", meta, ObjectId.Empty);
    }
    #endregion
    #region 其他
    public ObservableList<GainItemViewModel> GainList { get; } = new ObservableList<GainItemViewModel>();

    #endregion
    protected override void OnStart()
    {
        EquipmentList.Clear();
        // Creates one slot per EquipmentPartTypeCode value, in enum order. 角色_装备_列表 can only match
        // parts that have a slot here.
        foreach (EquipmentPartTypeCode code in Enum.GetValues(typeof(EquipmentPartTypeCode)))
        {
            EquipmentItemViewModel vm = new EquipmentItemViewModel(code);
            // vm.Meta is read when the command runs, not when it is created, so a click uses
            // whatever meta SetMeta assigned last.
            vm.ClickCommand = new DelegateCommand(() => OnClickEquipment(vm.Meta));
            EquipmentList.Add(vm);
        }
    }
    protected override void OnShowStart()
    {
        // Both requests carry _updatedAt, which is DateTime.MinValue until a detail event has set
        // it.
        NetworkFactory.SendOperationEvent(OperationEventCode.角色_详情, _updatedAt);
        NetworkFactory.SendOperationEvent(OperationEventCode.角色_装备_列表, _updatedAt);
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
    private ObjectId _id;
    public ObjectId Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value); }
    }

    private int _userId;
    public int UserId
    {
        get { return _userId; }
        set { SetProperty(ref _userId, value); }
    }
    private int _playerId;
    public int PlayerId
    {
        get { return _playerId; }
        set { SetProperty(ref _playerId, value); }
    }

    private string _playerName;
    public string PlayerName
    {
        get { return _playerName; }
        set { SetProperty(ref _playerName, value); }
    }
    private string _playerTitle;
    public string PlayerTitle
    {
        get { return _playerTitle; }
        set { SetProperty(ref _playerTitle, value); }
    }
    private string _modelName;
    public string ModelName
    {
        get { return _modelName; }
        set { SetProperty(ref _modelName, value); }
    }
    private int _characterType;
    public int CharacterType
    {
        get { return _characterType; }
        set { SetProperty(ref _characterType, value); }
    }
    private int _level;
    public int Level
    {
        get { return _level; }
        set { SetProperty(ref _level, value); }
    }
    private long _exp;
    public long Exp
    {
        get { return _exp; }
        set { SetProperty(ref _exp, value); }
    }
    private long _expMax;
    public long ExpMax
    {
        get { return _expMax; }
        set { SetProperty(ref _expMax, value); }
    }

    private byte _mapId;
    public byte MapId
    {
        get { return _mapId; }
        set { SetProperty(ref _mapId, value); }
    }

    private byte _x;
    public byte X
    {
        get { return _x; }
        set { SetProperty(ref _x, value); }
    }

    private byte _y;
    public byte Y
    {
        get { return _y; }
        set { SetProperty(ref _y, value); }
    }

    private int _ap;
    public int Ap
    {
        get { return _ap; }
        set
        {
            // ShowMessage runs before SetProperty, so _ap still holds the old value; swapping the
            // two lines would pass the new value twice. It runs on every assignment, even when the
            // value is unchanged.
            视图_属性提升提示.ShowMessage("<color=orange>角色</color>伤害", _ap, value, false);
            SetProperty(ref _ap, value);
        }
    }
    private int _mp;
    public int Mp
    {
        get { return _mp; }
        set { SetProperty(ref _mp, value); }
    }
    private int _hp;
    public int Hp
    {
        get { return _hp; }
        set { SetProperty(ref _hp, value); }
    }
    private int _sp;
    public int Sp
    {
        get { return _sp; }
        set
        {
            // Same order as Ap: the old _sp is passed before it is overwritten.
            视图_属性提升提示.ShowMessage("<color=orange>角色</color>速度", _sp, value, false);
            SetProperty(ref _sp, value);
        }
    }
    private int _hpMax;
    public int HpMax
    {
        get { return _hpMax; }
        set
        {
            // Same order as Ap; this runs on each detail event and each HP update event.
            视图_属性提升提示.ShowMessage("<color=orange>角色</color>血量", _hpMax, value, false);
            SetProperty(ref _hpMax, value);
        }
    }
    private int _mpMax;
    public int MpMax
    {
        get { return _mpMax; }
        set { SetProperty(ref _mpMax, value); }
    }
    private int _df;
    public int Df
    {
        get { return _df; }
        set { SetProperty(ref _df, value); }
    }
    private int _mf;
    public int Mf
    {
        get { return _mf; }
        set { SetProperty(ref _mf, value); }
    }

    private float _expProgress;
    public float ExpProgress
    {
        get { return _expProgress; }
        set { SetProperty(ref _expProgress, value); }
    }
    private float _hpProgress;
    public float HpProgress
    {
        get { return _hpProgress; }
        set { SetProperty(ref _hpProgress, value); }
    }
    private float _mpProgress;
    public float MpProgress
    {
        get { return _mpProgress; }
        set { SetProperty(ref _mpProgress, value); }
    }

    private string _spell1Name;
    public string Spell1Name
    {
        get { return _spell1Name; }
        set { SetProperty(ref _spell1Name, value); }
    }
    private string _spell1Desc;
    public string Spell1Desc
    {
        get { return _spell1Desc; }
        set { SetProperty(ref _spell1Desc, value); }
    }

    private string _spell2Name;
    public string Spell2Name
    {
        get { return _spell2Name; }
        set { SetProperty(ref _spell2Name, value); }
    }
    private string _spell2Desc;
    public string Spell2Desc
    {
        get { return _spell2Desc; }
        set { SetProperty(ref _spell2Desc, value); }
    }

    private int _totalPower;
    public int TotalPower
    {
        get { return _totalPower; }
        set { SetProperty(ref _totalPower, value); }
    }
    private int _playerPower;
    public int PlayerPower
    {
        get { return _playerPower; }
        set { SetProperty(ref _playerPower, value); }
    }

    private PlayerPageTab _pageTab;
    public PlayerPageTab PageTab
    {
        get { return _pageTab; }
        set { SetProperty(ref _pageTab, value); }
    }

    public ObservableList<PlayerSpellViewModel> Spells { get; } = new ObservableList<PlayerSpellViewModel>();

    public void ClickPageTab(string tabName)
    {
        // Enum.TryParse accepts member names and also numeric strings, so "2" gives 天赋. Any string
        // that fails to parse falls back to 属性.
        if (Enum.TryParse(tabName, out PlayerPageTab pageTab))
        {
            PageTab = pageTab;
        }
        else
        {
            PageTab = PlayerPageTab.属性;
        }

        // The request is sent every time this tab is chosen, including when it is chosen again.
        if (PageTab == PlayerPageTab.天赋)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.角色_天赋_详情);
        }
    }
}
