/*
 * Keeps the client-side model of a character's inventory screen in step with server events, and
 * turns user clicks into server requests. OnStart builds four 25-slot bag lists and chains their
 * slots into FullViewModelList. It also builds a separate 25-slot temporary list and one equipment
 * entry per EquipmentPartTypeCode value. The network handlers registered in OnEnable only fill,
 * update or reset those existing objects, so events that arrive before OnStart find no slots.
 * Permanent-bag events search FullViewModelList and recompute _hash, temporary-bag events touch
 * only SlotViewModelListTemp, and OnShowStart sends _hash and _updatedAt to the server each time
 * the view is shown.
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
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_背包 : BaseViewModel<视图_背包>
{
    /// <summary>
    /// The first four values select SlotViewModelList1 to 4 and the last selects
    /// SlotViewModelListTemp. OnClickInventoryNumber handles all five and throws for any other byte
    /// value cast into this type.
    /// </summary>
    public enum InventoryNumber : byte
    {
        背包1,
        背包2,
        背包3,
        背包4,
        临时背包,
    }

    /// <summary>
    /// Each listener added here is removed with the same code and handler in OnDisable. The
    /// handlers therefore run only while the component is enabled and are not registered twice when
    /// it is enabled again.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener((SubEventCode) 150,on道具_列表);
        NetworkFactory.AddSubEventListener((SubEventCode) 154,on道具_添加);
        NetworkFactory.AddSubEventListener((SubEventCode) 155,on道具_更新);
        NetworkFactory.AddSubEventListener((SubEventCode) 152,on道具_删除);
        NetworkFactory.AddSubEventListener(SubEventCode.OnPlayerEquipList,on角色_装备_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.OnPlayerDetail,on角色_详情);
        
        NetworkFactory.AddSubEventListener(SubEventCode.OnPlayerBackpackInventory,on道具_临时_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.OnPlayerBackpackAdd,on道具_临时_添加);
        NetworkFactory.AddSubEventListener(SubEventCode.OnPlayerBackpackUpdate,on道具_临时_删除);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener((SubEventCode) 150,on道具_列表);
        NetworkFactory.RemoveSubEventListener((SubEventCode) 154,on道具_添加);
        NetworkFactory.RemoveSubEventListener((SubEventCode) 155,on道具_更新);
        NetworkFactory.RemoveSubEventListener((SubEventCode) 152,on道具_删除);
        NetworkFactory.RemoveSubEventListener(SubEventCode.OnPlayerEquipList,on角色_装备_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.OnPlayerDetail,on角色_详情);
        
        NetworkFactory.RemoveSubEventListener(SubEventCode.OnPlayerBackpackInventory,on道具_临时_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.OnPlayerBackpackAdd,on道具_临时_添加);
        NetworkFactory.RemoveSubEventListener(SubEventCode.OnPlayerBackpackUpdate,on道具_临时_删除);
    }
    /// <summary>
    /// Registered for the OnPlayerBackpackUpdate event. It resets the temporary slot holding the id
    /// found under key 1, and an unknown id leaves every slot as it was. The permanent bags and
    /// _hash are not touched.
    /// </summary>
    private void on道具_临时_删除(EventData response)
    {
        var p = response.Parameters;
        GameUtils.TryReadDic<ObjectId>(p, 1, out var id);
        var target = SlotViewModelListTemp.FirstOrDefault(p => p.Id == id);
        target?.Reset();
    }

    /// <summary>
    /// Places the item in the first free temporary slot in list order, and when all 25 are taken
    /// the item is dropped silently. Bind and lock are always passed as false, since only id, type
    /// and amount are read from the event.
    /// </summary>
    private void on道具_临时_添加(EventData response)
    {
        var p = response.Parameters;
        GameUtils.TryReadDic<ObjectId>(p, 1, out var id);
        GameUtils.TryReadDic<short>(p, 2, out var propTypeId);
        GameUtils.TryReadDic<int>(p, 3, out var amount);
        var target = SlotViewModelListTemp.FirstOrDefault(p => p.Id == ObjectId.Empty);
        target?.SetModel(id, propTypeId, amount, false, false);
    }

    /// <summary>
    /// Rebuilds the temporary bag from scratch: every slot is reset, then entries fill slots 0, 1,
    /// 2 and onward. With 27 entries, 25 are placed, and the loop logs and stops at the 26th.
    /// </summary>
    private void on道具_临时_列表(EventData response)
    {
        foreach (var vm in SlotViewModelListTemp)
        {
            vm.Reset();
        }
        GameUtils.TryReadDic<IList>(response.Parameters, 1, out var list);
        // Each entry must be a Dictionary<byte, object>. The id is read from key 0 here, while the
        // single-item add events read it from key 1.
        foreach (Dictionary<byte,object> p in list) 
        {
            var target = SlotViewModelListTemp.FirstOrDefault(p => p.Id == ObjectId.Empty);
            if (target == null)
            {
                Debug.LogFormat("背包已满");
                break;
            }
            GameUtils.TryReadDic<ObjectId>(p, 0, out var id);
            GameUtils.TryReadDic<short>(p, 2, out var propTypeId);
            GameUtils.TryReadDic<int>(p, 3, out var amount);
            GameUtils.TryReadDic<bool>(p, 4, out var isBind);
            GameUtils.TryReadDic<bool>(p, 5, out var isLock);
            target.SetModel(id, propTypeId, amount, isBind, isLock);
        }
    }

    /// <summary>
    /// _updatedAt is written straight from key 16 and sent back in OnShowStart. Level set here is
    /// what OnClickInventoryNumber checks before opening bags 2 to 4.
    /// </summary>
    private void on角色_详情(EventData response)
    {
        var p = response.Parameters;
        GameUtils.TryReadDic<DateTime>(p, 16, out _updatedAt);
        GameUtils.TryReadDic<int>(p, 20, out var playerPower);
        GameUtils.TryReadDic<int>(p, 22, out var totalPower);
        GameUtils.TryReadDic<int>(p, 5, out var level);
        GameUtils.TryReadDic<int>(p, 2, out var playerId);
        PlayerId = playerId;
        TotalPower = totalPower;
        PlayerPower = playerPower;
        Level = level;
    }

    /// <summary>
    /// Resets every equipment entry, then for each listed piece finds the entry for its part and
    /// attaches the EquipmentObject matching both part and level. A part with no entry is skipped.
    /// A part/level pair with no meta row still reaches SetMeta, with a null meta and the two point
    /// values.
    /// </summary>
    private void on角色_装备_列表(EventData response)
    {
        foreach (var vm in EquipmentList)
        {
            vm.Reset();
        }
        GameUtils.TryReadDic<IList>(response.Parameters, 1, out var list);
        foreach (Dictionary<byte,object> p in list) 
        {
            GameUtils.TryReadDic(p, 1, out EquipmentPartTypeCode part);
            GameUtils.TryReadDic(p, 2, out byte level);
            GameUtils.TryReadDic(p, 3, out short point);
            GameUtils.TryReadDic(p, 4, out short point2);
            var vm = EquipmentList.FirstOrDefault(p => p.Part == part);
            if (vm != null)
            {
                var meta = MetaTable<EquipmentObject>
                    .ItemList.FirstOrDefault(p => p.Part == vm.Part && p.Level == level);
                vm.SetMeta(meta, point, point2);
            }
        }
    }
    
    
    /// <summary>
    /// Changes amount, bind and lock in place on the slot with the matching id across the four
    /// bags. An unknown id changes nothing, yet _hash is still recomputed.
    /// </summary>
    private void on道具_更新(EventData eventData)
    {
        var p = eventData.Parameters;
        GameUtils.TryReadDic<ObjectId>(p, 1, out var id);
        GameUtils.TryReadDic<int>(p, 2, out var amount);
        GameUtils.TryReadDic<bool>(p, 3, out var isBind);
        GameUtils.TryReadDic<bool>(p, 4, out var locked);

        var target = GetSlotViewModelById(id);
        if (target != null)
        {
            target.Amount = amount;
            target.Bind = isBind;
            target.Locked = locked;
        }
        
        RefreshHash();
    }
    
    /// <summary>
    /// GetSlotViewModelById with ObjectId.Empty yields the first free slot in FullViewModelList
    /// order, so new items fill bag 1 before bag 2, and so on. With all 100 slots taken, the item
    /// is not shown.
    /// </summary>
    private void on道具_添加(EventData eventData)
    {
        var p = eventData.Parameters;
        GameUtils.TryReadDic<ObjectId>(p, 1, out var id);
        GameUtils.TryReadDic<short>(p, 2, out var prop_type_id);
        GameUtils.TryReadDic<int>(p, 3, out var amount);
        GameUtils.TryReadDic<bool>(p, 4, out var isBind);
        GameUtils.TryReadDic<bool>(p, 5, out var isLock);
        
        var target = GetSlotViewModelById(ObjectId.Empty);
        target?.SetModel(id, prop_type_id, amount, isBind, isLock);

        RefreshHash();
    }

    private void on道具_删除(EventData eventData)
    {
        var p = eventData.Parameters;
        GameUtils.TryReadDic<ObjectId>(p, 1, out var id);
        var target = GetSlotViewModelById(id);
        target?.Reset();

        RefreshHash();
    }

    /// <summary>
    /// Linear search over the 100 permanent slots in creation order that returns null when nothing
    /// matches. Called with ObjectId.Empty, it finds the first free slot.
    /// </summary>
    SlotViewModel GetSlotViewModelById(ObjectId id)
    {
        return FullViewModelList.FirstOrDefault(p => p.Id == id);
    }

    /// <summary>
    /// Full resync of the permanent bags: every slot is reset before refilling, so items missing
    /// from the list disappear. Items are packed from the front in list order. With 30 entries,
    /// slots 0 to 24 of bag 1 and slots 0 to 4 of bag 2 are filled.
    /// </summary>
    private void on道具_列表(EventData eventData)
    {
        var p = eventData.Parameters;
        GameUtils.TryReadDic<IList>(p, 1, out var bagList);
        foreach (var viewModel in FullViewModelList)
        {
            viewModel.Reset();
        }

        foreach (Dictionary<byte, object> propData in bagList)
        {
            var target = GetSlotViewModelById(ObjectId.Empty);
            if (target == null)
            {
                Debug.LogFormat("背包已满");
                break;
            }

            GameUtils.TryReadDic<ObjectId>(propData, 0, out var id);
            GameUtils.TryReadDic<short>(propData, 2, out var prop_type_id);
            GameUtils.TryReadDic<int>(propData, 3, out var quantity);
            GameUtils.TryReadDic<bool>(propData, 4, out var bind);
            GameUtils.TryReadDic<bool>(propData, 5, out var locked);
            target.SetModel(id, prop_type_id, quantity, bind, locked);
        }
        RefreshHash();
    }

    /// <summary>
    /// Folds every occupied permanent slot into _hash with XOR, starting from 250. Each GetHash
    /// also XORs in 250, so one occupied slot with id hash a and amount hash b gives 250 ^ (250 ^ a
    /// ^ b) = a ^ b. Because XOR ignores order, moving an item to another slot leaves _hash
    /// unchanged.
    /// </summary>
    void RefreshHash()
    {
        _hash = 250;
        foreach (var vm in FullViewModelList.Where(p => p.Id != ObjectId.Empty).ToList())
        {
            _hash ^= vm.GetHash();
        }
    }
    /// <summary>
    /// One grid cell. Id equal to ObjectId.Empty marks the cell as free, which the outer handlers
    /// rely on when looking for space. SetModel fills the cell and Reset empties it.
    /// </summary>
    public class SlotViewModel : BindableObject
    {
        public int Index;
        private ICommand _clickCommand;
        public ICommand ClickCommand { get => _clickCommand; set => SetProperty(ref _clickCommand, value); }

        public List<byte> ActionList = new List<byte>(); 
        
        private string _sprite;
        public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }
        
        public ObjectId Id;
        public PropObject Meta;
        public SlotViewModel(int index)
        {
            Index = index;
        }

        private bool _isUiReady = false;
        /// <summary>
        /// UI已经显示时，显示那些需要等到真正渲染出ui时才有的内容
        /// </summary>
        public bool IsUiReady { get => _isUiReady; set => SetProperty(ref _isUiReady, value); }

        
        private bool _selected;
        public bool Selected { get => _selected; set => SetProperty(ref _selected, value); }

        public byte InventorySubType;
        public int PropTypeId;

        private int _amount;

        public int Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        private byte _level;
        public byte Level { get => _level; set => SetProperty(ref _level, value); }
        private bool _locked;

        public bool Locked { get => _locked; set => SetProperty(ref _locked, value); }
        private bool _bind;

        public bool Bind { get => _bind; set => SetProperty(ref _bind, value); }
        private bool _showAmount;
        public bool ShowAmount { get => _showAmount; set => SetProperty(ref _showAmount, value); }
        
        private bool _showSBLabel;
        
        public bool ShowSBLabel { get => _showSBLabel; set => SetProperty(ref _showSBLabel, value); }
        
        private bool _showXQLabel;
        
        public bool ShowXQLabel { get => _showXQLabel; set => SetProperty(ref _showXQLabel, value); }
        
        private string _label;
        public string Label { get => _label; set => SetProperty(ref _label, value);}

        /// <summary>
        /// Overwrites every display field before looking up the PropObject by type id, so flags
        /// from a previous item do not survive. When no meta row matches, a message with the table
        /// size is logged and Sprite keeps its old value. IsUiReady is set last, so bound UI reacts
        /// once the other fields are in place.
        /// </summary>
        public void SetModel(ObjectId id,int propTypeId, int amount, bool isBind, bool isLock)
        {
            this.Id = id;
            Amount = amount;
            this.PropTypeId = propTypeId;
            Level = 0;
            Locked = isLock;
            Bind = isBind;
            ShowAmount = false;
            ShowSBLabel = false;
            ShowXQLabel = false;
            Label = "";

            Meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
            if (Meta == null)
            {
                Debug.LogFormat("not found prop meta by id={0},{1}", propTypeId, MetaTable<PropObject>.ItemList.Count);
            }
            else
            {
                Sprite = Meta.Icon;
                // Amount is shown only for stackable props, meaning a Stack greater than 1.
                if (Meta.Stack > 1) ShowAmount = true;

                // Only these two function type names get a label. It is taken from the SBObject or
                // XQObject row whose PropTypeId equals this prop's id. A missing row gives a null
                // Label, but the flag is still raised.
                if (Meta.FunctionTypeName == "神兵")
                {
                    var item = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == Meta.Id);
                    Label = item?.DisplayName;
                    ShowSBLabel = true;
                }
                else if (Meta.FunctionTypeName == "仙器")
                {
                    var item = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == Meta.Id);
                    Label = item?.DisplayName;
                    ShowXQLabel = true;
                }
            }
            ActionList.Clear();
            IsUiReady = true;
        }

        /// <summary>
        /// Unlike SetModel, this leaves Label, PropTypeId and Selected as they were. Setting Id to
        /// ObjectId.Empty frees the slot for the next add.
        /// </summary>
        public void Reset()
        {
            Sprite = "";
            IsUiReady = false;
            Id = ObjectId.Empty;
            Amount = 0;
            Level = 0;
            Locked = false;
            Bind = false;
            ShowSBLabel = false;
            ShowXQLabel = false;
            ShowAmount = false;
            Meta = null;
            ActionList.Clear();
        }
        /// <summary>
        /// Combines the id's string hash with the amount, so a change in amount on the same item
        /// also changes the value RefreshHash builds.
        /// </summary>
        public int GetHash()
        {
            return 250 ^ Id.ToString().GetHashCode() ^ Amount.GetHashCode();
        }
    }

    public ObservableList<EquipmentItemViewModel> EquipmentList { get; set; } = new ObservableList<EquipmentItemViewModel>();
    [NonSerialized] private byte _slotInitAmount = 40;
    /// <summary>
    /// Stays 0 until RefreshHash first runs after a permanent-bag event, so before that OnShowStart
    /// sends 0.
    /// </summary>
    [NonSerialized] private int _hash = 0;
    public ObservableList<SlotViewModel> SlotViewModelList1 { get; } = new ObservableList<SlotViewModel>();
    public ObservableList<SlotViewModel> SlotViewModelList2 { get; } = new ObservableList<SlotViewModel>();
    public ObservableList<SlotViewModel> SlotViewModelList3 { get; } = new ObservableList<SlotViewModel>();
    public ObservableList<SlotViewModel> SlotViewModelList4 { get; } = new ObservableList<SlotViewModel>();
    public ObservableList<SlotViewModel> SlotViewModelListTemp { get; } = new ObservableList<SlotViewModel>();

    /// <summary>
    /// Plain list holding the same 100 slot objects as SlotViewModelList1 to 4, in that order, with
    /// no temporary slots. Every id search, the selection reset and the hash walk go over it.
    /// </summary>
    public List<SlotViewModel> FullViewModelList { get; } = new List<SlotViewModel>();

    // 保存缓存刷新所必须的时间属性
    [NonSerialized] private DateTime _updatedAt;
    
    /// <summary>
    /// Chooses which of the five lists the view shows. Within this class it is changed only by
    /// OnClickInventoryNumber, which applies the level gates.
    /// </summary>
    private InventoryNumber _currentInventory;
    public InventoryNumber CurrentInventory { get => _currentInventory;  set => SetProperty(ref _currentInventory , value); }

    private ObjectId _id;
    public ObjectId Id { get => _id; set => SetProperty(ref _id, value); }

    private int _userId;
    public int UserId { get => _userId; set => SetProperty(ref _userId, value); }

    private int _playerId;
    public int PlayerId { get => _playerId; set => SetProperty(ref _playerId, value); }

    private string _playerName;
    public string PlayerName { get => _playerName; set => SetProperty(ref _playerName, value); }

    private int _characterType;
    public int CharacterType 
    { 
        get => _characterType;
        set => SetProperty(ref _characterType, value);
    }

    private int _level;
    public int Level 
    { 
        get => _level;
        set => SetProperty(ref _level, value);
    }

    private int _exp;
    public int Exp 
    { 
        get => _exp;
        set => SetProperty(ref _exp, value);
    }

    private int _expMax;
    public int ExpMax 
    { 
        get => _expMax;
        set => SetProperty(ref _expMax, value);
    }

    private byte _mapId;
    public byte MapId 
    { 
        get => _mapId;
        set => SetProperty(ref _mapId, value);
    }

    private byte _x;
    public byte X 
    { 
        get => _x;
        set => SetProperty(ref _x, value);
    }

    private byte _y;
    public byte Y 
    { 
        get => _y;
        set => SetProperty(ref _y, value);
    }

    private int _hatLevel;
    public int HatLevel { get => _hatLevel; set => SetProperty(ref _hatLevel, value); }

    private int _shoeLevel;
    public int ShoeLevel { get => _shoeLevel; set => SetProperty(ref _shoeLevel, value); }

    private int _clothLevel;
    public int ClothLevel { get => _clothLevel; set => SetProperty(ref _clothLevel, value); }

    private int _weaponLevel;
    public int WeaponLevel { get => _weaponLevel; set => SetProperty(ref _weaponLevel, value); }

    private int _necklaceLevel;
    public int NecklaceLevel { get => _necklaceLevel; set => SetProperty(ref _necklaceLevel, value); }

    private string _shoeSprite;
    public string ShoeSprite { get => _shoeSprite; set => SetProperty(ref _shoeSprite, value); }

    private string _hatSprite;
    public string HatSprite { get => _hatSprite; set => SetProperty(ref _hatSprite, value); }

    private string _clothSprite;
    public string ClothSprite { get => _clothSprite; set => SetProperty(ref _clothSprite, value); }

    private string _weaponSprite;
    public string WeaponSprite { get => _weaponSprite; set => SetProperty(ref _weaponSprite, value); }

    private string _necklaceSprite;
    public string NecklaceSprite { get => _necklaceSprite; set => SetProperty(ref _necklaceSprite, value); }
    
    private string _modelName;
    public string ModelName 
    { 
        get => _modelName;  
        set => SetProperty(ref _modelName, value);
    }

    private int _totalPower;
    public int TotalPower { get => _totalPower; set => SetProperty(ref _totalPower , value); }
    
    private int _playerPower;
    public int PlayerPower { get => _playerPower; set => SetProperty(ref _playerPower , value); }

    private ICommand _clickInventory1;

    public ICommand ClickInventory1
    {
        get => _clickInventory1;
        set => SetProperty(ref _clickInventory1, value);
    }
    
    private ICommand _clickInventory2;

    public ICommand ClickInventory2
    {
        get => _clickInventory2;
        set => SetProperty(ref _clickInventory2, value);
    }
    
    private ICommand _clickInventory3;

    public ICommand ClickInventory3
    {
        get => _clickInventory3;
        set => SetProperty(ref _clickInventory3, value);
    }

    
    private ICommand _clickInventory4;

    public ICommand ClickInventory4
    {
        get => _clickInventory4;
        set => SetProperty(ref _clickInventory4, value);
    }
    
    private ICommand _clickInventoryTemp;

    public ICommand ClickInventoryTemp
    {
        get => _clickInventoryTemp;
        set => SetProperty(ref _clickInventoryTemp, value);
    }

 



    

    /// <summary>
    /// Clears every list before refilling, so a second call rebuilds the slots instead of
    /// appending. Each click lambda captures its own vm, because vm is declared inside the loop
    /// body.
    /// </summary>
    protected override void OnStart()
    {
        FullViewModelList.Clear();

        SlotViewModelList1.Clear();
        for (int i = 0; i < 25; i++)
        {
            var vm = new SlotViewModel(i);
            vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
            SlotViewModelList1.Add(vm);
            FullViewModelList.Add(vm);
        }
        
        SlotViewModelList2.Clear();
        for (int i = 0; i < 25; i++)
        {
            var vm = new SlotViewModel(i);
            vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
            SlotViewModelList2.Add(vm);
            FullViewModelList.Add(vm);
        }
        
        SlotViewModelList3.Clear();
        for (int i = 0; i < 25; i++)
        {
            var vm = new SlotViewModel(i);
            vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
            SlotViewModelList3.Add(vm);
            FullViewModelList.Add(vm);
        }
        
        SlotViewModelList4.Clear();
        for (int i = 0; i < 25; i++)
        {
            var vm = new SlotViewModel(i);
            vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
            SlotViewModelList4.Add(vm);
            FullViewModelList.Add(vm);
        }
        
        // Temporary slots get a different click handler and are not added to FullViewModelList, so
        // permanent-bag searches, selection and the hash never see them.
        SlotViewModelListTemp.Clear();
        for (int i = 0; i < 25; i++)
        {
            var vm = new SlotViewModel(i);
            vm.ClickCommand = new DelegateCommand(() => { OnClickTempItem(vm); });
            SlotViewModelListTemp.Add(vm);
        }
        
        EquipmentList.Clear();

        // One equipment entry per enum value. Clicking an entry that has no meta attached does
        // nothing.
        foreach (EquipmentPartTypeCode itemValue in Enum.GetValues(typeof(EquipmentPartTypeCode)))
        {
            var vm = new EquipmentItemViewModel(itemValue);
            vm.ClickCommand = new DelegateCommand(() =>
            {
                if (vm.Meta != null) OnClickEquipment(vm.Meta);
            });
            EquipmentList.Add(vm);
        }

  

        ClickInventory1 = new DelegateCommand(() =>
        {
            OnClickInventoryNumber(InventoryNumber.背包1);
        });	
        
        ClickInventory2 = new DelegateCommand(() =>
        {
            OnClickInventoryNumber(InventoryNumber.背包2);
        });           

        ClickInventory3 = new DelegateCommand(() =>
        {
            OnClickInventoryNumber(InventoryNumber.背包3);
        });
        
        
        ClickInventory4 = new DelegateCommand(() =>
        {
            OnClickInventoryNumber(InventoryNumber.背包4);
        });         

        ClickInventoryTemp = new DelegateCommand(() =>
        {
            OnClickInventoryNumber(InventoryNumber.临时背包);
        });
    }

    /// <summary>
    /// Bags 2, 3 and 4 open only at Level 30, 60 and 90 or higher; below that a bubble message is
    /// shown and CurrentInventory stays the same. Each allowed case jumps to the bag 1 case, the
    /// only place that assigns. For example, at Level 45 bag 2 opens while bag 3 shows the message.
    /// </summary>
    private void OnClickInventoryNumber(InventoryNumber number)
    {
        switch (number)
        {
            case InventoryNumber.背包1:
                CurrentInventory = number;
                break;
            case InventoryNumber.背包2:
                if (Level >= 30)
                {
                    goto case InventoryNumber.背包1;
                }
                else
                {
                    视图_冒泡消息.ShowMessage("30级开启背包2");
                }
                break;
            case InventoryNumber.背包3:
                if (Level >= 60)
                {
                    goto case InventoryNumber.背包1;
                }
                else
                {
                    视图_冒泡消息.ShowMessage("60级开启背包3");
                }
                break;
            case InventoryNumber.背包4:
                if (Level >= 90)
                {
                    goto case InventoryNumber.背包1;
                }
                else
                {
                    视图_冒泡消息.ShowMessage("90级开启背包4");
                }
                break;
            // Asks the server for the temporary list before switching. The reply is handled by
            // on道具_临时_列表.
            case InventoryNumber.临时背包:
                NetworkFactory.SendOperationEvent(OperationEventCode.PlayerBackpackInventory);
                goto case InventoryNumber.背包1;
            default:
                throw new ArgumentOutOfRangeException(nameof(number), number, null);
        }
    }

    /// <summary>
    /// Records the clicked equipment in UiState before opening the equipment view titled with the
    /// hero name and part.
    /// </summary>
    protected void OnClickEquipment(EquipmentObject meta)
    {
        UiState.SelectedPlayerEquipment = meta;
        视图_装备库.Show($"角色<color=orange>{HeroManager.HeroName}</color>的<color=orange>{meta.Part}</color>",meta, ObjectId.Empty);
    }

    /// <summary>
    /// Runs on every show. The permanent-bag request carries the current _hash, and the detail
    /// request carries _updatedAt from the last detail event. The temporary list is requested only
    /// when that tab is current.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent((OperationEventCode) 150, _hash);
        ModelName = HeroManager.CharacterMeta.ModelMeta.Name;
        NetworkFactory.SendOperationEvent(OperationEventCode.OnEquipList,123);
        NetworkFactory.SendOperationEvent(OperationEventCode.OnPlayerDetail, _updatedAt);
        if (CurrentInventory == InventoryNumber.临时背包)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.PlayerBackpackInventory);  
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

    /// <summary>
    /// Keeps a single selection across the 100 permanent slots. An empty slot can be selected and
    /// then sets UiState.SelectedPropId to ObjectId.Empty, but the detail view opens only for
    /// occupied slots.
    /// </summary>
    void OnClickItem(SlotViewModel vm)
    {
        foreach (var viewModel in FullViewModelList)
        {
            viewModel.Selected = false;
        }

        vm.Selected = true;
        if (vm.Id != ObjectId.Empty)
        {
            视图_道具实例详情.Show(vm.Id, vm.Meta, ObjectId.Empty);
        }
        UiState.SelectedPropId = vm.Id;
    }

 
    /// <summary>
    /// Sends the item's id to the server and changes nothing locally. The slot is cleared when an
    /// OnPlayerBackpackUpdate event reaches on道具_临时_删除. Empty slots send nothing.
    /// </summary>
    void OnClickTempItem(SlotViewModel vm)
    {
        if (vm.Id != ObjectId.Empty)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.PlayerBackpackUpdate,vm.Id);
        }
    }
    /// <summary>
    /// Switches the view to bag 1, which has no level requirement, before sending the organize
    /// request.
    /// </summary>
    public void 整理背包()
    {
        OnClickInventoryNumber(InventoryNumber.背包1);
        NetworkFactory.SendOperationEvent(OperationEventCode.Organize);
    }
}
