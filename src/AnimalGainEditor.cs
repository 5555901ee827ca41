/*
 * Drives a point-allocation editor for a pet's attributes. Awake builds one row view model per
 * gain record in the two categories. Setup loads the pet's total points, spent points and base
 * values, and the up/down commands move single points between the shared pool and a row. Each row
 * recomputes its displayed value whenever its points change and refreshes every row's buttons
 * through the static Instance. SavePoint sends only the positive per-row increases, ResetPoint
 * asks the server for a reset, and CancelSavePoint rolls the rows back to their loaded points.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class AnimalGainEditor : BindableMonoBehaviour
{
    #region ViewModel

    /// <summary>
    /// One bindable row. BasePoint and BaseValue come from the server, CurrentPoint tracks the
    /// unsaved allocation, and ShowUp and ShowDown gate the buttons.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public GainObject Meta;
        private string _name;
        private int _basePoint;
        private float _baseValue;
        private int _currentPoint;
        private string _currentValue;
        private ICommand _upCommand;
        private ICommand _downCommand;
        private bool _showUp;
        private bool _showDown;
        private float _worthValue;

        public ItemViewModel(GainObject meta, int basePoint, float baseValue)
        {
            Meta = meta;
            Name = meta.Name;
            BasePoint = basePoint;
            BaseValue = baseValue;
            ShowUp = false;
            ShowDown = false;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value, "Name");
        }

        public int BasePoint
        {
            get => _basePoint;
            set => SetProperty(ref _basePoint, value, "BasePoint");
        }

        public float BaseValue
        {
            get => _baseValue;
            set => SetProperty(ref _baseValue, value, "BaseValue");
        }

        public int CurrentPoint
        {
            get => _currentPoint;
            set
            {
                SetProperty(ref _currentPoint, value, "CurrentPoint");
                // The offset is the points added since load times WorthValue. For example,
                // BasePoint 2, CurrentPoint 5 and WorthValue 1.5 give currentOff 4.5.
                float currentOff = (CurrentPoint - BasePoint) * WorthValue;
                if (Meta.ShowType == "百分比")
                {
                    // For percentage rows the offset is scaled by 100 before the sum is divided by
                    // 100. With currentOff 4.5 and BaseValue 10, (450 + 10) / 100 = 4.6, which
                    // displays as "4.6%".
                    var tmp = (currentOff * 100 + BaseValue) / 100;
                    CurrentValue = tmp + "%";
                }
                else
                {
                    CurrentValue = "" + (currentOff + BaseValue);
                }

                // Any point change refreshes the buttons of every row and the save button, because
                // they all depend on the shared pool. This also runs during Setup and Reset.
                Instance.UpdateAllButton();
            }
        }

        public void UpdateButton()
        {
            var totalPoint = Instance.TotalPoint;
            var currentPoint = Instance.CurrentPoint;
            // Up is offered while the editor's running CurrentPoint is below TotalPoint. Down is
            // offered only once this row holds more than its loaded BasePoint, so loaded points
            // cannot be taken back here.
            ShowUp = currentPoint < totalPoint;
            if (CurrentPoint - BasePoint > 0)
            {
                ShowDown = true;
            }
            else
            {
                ShowDown = false;
            }
        }

        public void Reset()
        {
            CurrentPoint = BasePoint;
        }

        public string CurrentValue
        {
            get => _currentValue;
            set => SetProperty(ref _currentValue, value, "CurrentValue");
        }

        public ICommand UpCommand
        {
            get => _upCommand;
            set => SetProperty(ref _upCommand, value, "UpCommand");
        }

        public ICommand DownCommand
        {
            get => _downCommand;
            set => SetProperty(ref _downCommand, value, "DownCommand");
        }

        public bool ShowUp
        {
            get => _showUp;
            set => SetProperty(ref _showUp, value, "ShowUp");
        }

        public bool ShowDown
        {
            get => _showDown;
            set => SetProperty(ref _showDown, value, "ShowDown");
        }

        public float WorthValue
        {
            get => _worthValue;
            set => SetProperty(ref _worthValue, value, "WorthValue");
        }
    }

    #endregion

    #region VM

    public static AnimalGainEditor Instance;

    public ObservableList<ItemViewModel> 物理属性 { get; set; } = new ObservableList<ItemViewModel>();

    public ObservableList<ItemViewModel> 法术属性 { get; set; } = new ObservableList<ItemViewModel>();

    private int _totalPoint;

    public int TotalPoint
    {
        get => _totalPoint;
        set => SetProperty(ref _totalPoint, value, "TotalPoint");
    }


    private int _usedPoint;

    public int UsedPoint
    {
        get => _usedPoint;
        set => SetProperty(ref _usedPoint, value, "UsedPoint");
    }

    private int _currentPoint;

    public int CurrentPoint
    {
        get => _currentPoint;
        set => SetProperty(ref _currentPoint, value, "CurrentPoint");
    }

    private bool _showSaveButton;

    public bool ShowSaveButton
    {
        get => _showSaveButton;
        set => SetProperty(ref _showSaveButton, value, "ShowSaveButton");
    }

    #endregion

    public List<ItemViewModel> ItemList = new List<ItemViewModel>();

    private Dictionary<byte, byte> ChangedDic = new Dictionary<byte, byte>();

    public ObjectId AnimalId = ObjectId.Empty;

    private void Awake()
    {
        Instance = this;
        SetUpByCategory(物理属性, "物理属性");
        SetUpByCategory(法术属性, "法术属性");
    }

    // Use this for initialization
    private void Start()
    {
        BindingHelper.AddSource("AnimalGainEditor", this);
    }

    /// <summary>
    /// Rows are zeroed first so that values from a previous pet do not linger. UsedPoint and
    /// CurrentPoint both start at the sum of the pointDic values, so {1:3, 4:2} gives 5. The gains
    /// then set BaseValue, and pointDic sets BasePoint and aligns CurrentPoint with it, so no row
    /// starts with pending changes. Ids in either collection that have no matching row are ignored.
    /// </summary>
    public void Setup(ObjectId id, int totalPoint, Dictionary<byte, byte> pointDic, List<IntItem> gains)
    {
        AnimalId = id;
        foreach (var item in ItemList)
        {
            item.BasePoint = 0;
            item.BaseValue = 0;
            item.CurrentPoint = 0;
        }

        TotalPoint = totalPoint;
        UsedPoint = 0;
        CurrentPoint = 0;

        foreach (var pair in pointDic)
        {
            UsedPoint += pair.Value;
            CurrentPoint += pair.Value;
        }

        foreach (var item in gains)
        {
            var target = ItemList.FirstOrDefault(p => p.Meta.Id == item.Id);
            if (target != null)
            {
                target.BaseValue = item.V;
                // Assigning CurrentPoint again re-runs its setter, which refreshes the displayed
                // value with the new BaseValue.
                target.CurrentPoint = 0;
            }
        }

        foreach (var item in pointDic)
        {
            var target = ItemList.FirstOrDefault(p => p.Meta.Id == item.Key);
            if (target != null)
            {
                target.BasePoint = item.Value;
                target.CurrentPoint = target.BasePoint;
            }
        }

        UpdateAllButton();
    }

    public void ResetPoint()
    {
        NetworkFactory.SendOperation(OperationCode.宠物洗点, AnimalId);
    }

    /// <summary>
    /// Builds a map from gain id to CurrentPoint minus BasePoint for rows with a positive
    /// difference, and sends it with the pet id. Local BasePoint and UsedPoint are not changed here
    /// and stay as loaded until Setup runs again.
    /// </summary>
    public void SavePoint()
    {
        ChangedDic.Clear();
        foreach (ItemViewModel itemViewModel in ItemList)
        {
            int change = itemViewModel.CurrentPoint - itemViewModel.BasePoint;
            if (change > 0)
            {
                // The difference is cast to byte, so only values from 1 to 255 are carried
                // unchanged.
                ChangedDic.Add(itemViewModel.Meta.Id, (byte)change);
            }
        }

        foreach (var pair in ChangedDic)
        {
            Debug.LogFormat("key={0},v={1}", pair.Key, pair.Value);
        }

        NetworkFactory.SendOperation(OperationCode.宠物保存点, AnimalId, ChangedDic);
    }

    public void CancelSavePoint()
    {
        foreach (ItemViewModel itemViewModel in ItemList)
        {
            itemViewModel.Reset();
        }

        // Every row is back at its BasePoint, so the pool returns to the loaded sum.
        CurrentPoint = UsedPoint;
        UpdateAllButton();
    }

    /// <summary>
    /// ItemList is only appended to and never cleared here, so every call adds fresh rows to it on
    /// top of any existing ones.
    /// </summary>
    private void SetUpByCategory(ObservableList<ItemViewModel> vmlist, string category)
    {
        vmlist.Clear();
        Debug.LogFormat("=== set category for {0}", category);
        foreach (var meta in MetaTable<GainObject>.ItemList.Where(p => p.Category == category))
        {
            var vm = new ItemViewModel(meta, 0, 0);
            // Each lambda captures its own vm, so each button adjusts only the row it was created
            // for.
            vm.UpCommand = new DelegateCommand(() => OnClickUp(vm));
            vm.DownCommand = new DelegateCommand(() => OnClickDown(vm));
            vmlist.Add(vm);
            ItemList.Add(vm);
        }
    }

    private void UpdateAllButton()
    {
        foreach (ItemViewModel itemViewModel in ItemList)
        {
            itemViewModel.UpdateButton();
        }

        // The save button appears only when points have been added beyond the loaded amount.
        if (CurrentPoint > UsedPoint)
        {
            ShowSaveButton = true;
        }
        else
        {
            ShowSaveButton = false;
        }
    }


    /// <summary>
    /// The editor total is changed before the row, because the row's setter refreshes the buttons
    /// and must see the updated pool.
    /// </summary>
    private void OnClickUp(ItemViewModel vm)
    {
        CurrentPoint += 1;
        vm.CurrentPoint += 1;
    }

    public void OnClickDown(ItemViewModel vm)
    {
        CurrentPoint -= 1;
        vm.CurrentPoint -= 1;
    }
}
