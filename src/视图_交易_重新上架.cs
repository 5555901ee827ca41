/*
 * Lets the player pick one of their listed trade items and send it back to the server for resale
 * or recovery, with a quantity and unit price that the view keeps within bounds. Show records the
 * id to preselect, and OnShowStart requests the list with CH_TRADE_SELL_ROLE. The reply comes
 * through the sub-event listener registered in OnEnable, which rebuilds ViewModelList and selects
 * an item. OnClickItem copies that item into the bound Selected* properties and resets quantity
 * and price to 1. Every later amount or price change goes through SetTotalAmount or
 * SetSinglePrice, which clamp the value and then recompute TotalPrice.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class 视图_交易_重新上架 : BaseViewModel<视图_交易_重新上架>
{
    /// <summary>
    /// The row last chosen by OnClickItem. It stays null until a list reply yields at least one
    /// row, and while it is null SetTotalAmount, OnClickSell and OnClickReceive do nothing.
    /// </summary>
    private ItemViewModel _selectedItem;

    /// <summary>
    /// Id of the row to preselect when the list arrives, set by Show. If no row has this id, the
    /// first row is selected instead.
    /// </summary>
    public ObjectId SelectedId;

    private void OnEnable()
    {
        // The listener exists only while the component is enabled; OnDisable removes it, so
        // replies arriving while disabled are not handled here.
        NetworkFactory.AddSubEventListener(SubEventCode.CH_TRADE_SELL_ROLE, 交易_列出已上架物品);
    }


    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.CH_TRADE_SELL_ROLE, 交易_列出已上架物品);
    }

    /// <summary>
    /// Parameter 1 of the reply is a list of dictionaries, each holding the item's ObjectId at key
    /// 1, its prop type id at key 2 and its amount at key 3. The list is rebuilt from scratch on
    /// each reply, so earlier rows and their Selected flags are discarded.
    /// </summary>
    private void 交易_列出已上架物品(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList tempViewModelList);
        Debug.LogFormat("交易_列出已上架物品 {0}", tempViewModelList.Count);
        ViewModelList.Clear();
        foreach (Dictionary<byte, object> p1 in tempViewModelList)
        {
            GameUtils.TryReadDic(p1, 1, out ObjectId id);
            GameUtils.TryReadDic(p1, 2, out short propTypeId);
            GameUtils.TryReadDic(p1, 3, out int amount);
            AddItem(id,propTypeId, amount);
        }

        // Prefers the row whose Id equals SelectedId and otherwise takes the first row. With an
        // empty list nothing is selected.
        var selectedItem =  ViewModelList.FirstOrDefault(p => p.Id == SelectedId) ?? ViewModelList.FirstOrDefault();
        if(selectedItem != null) 
            OnClickItem(selectedItem);
    }

    private void AddItem(ObjectId id, short propTypeId, int amount)
    {
        
        // A row whose prop type id has no PropObject in the meta table is dropped, so the list can
        // be shorter than the reply.
        var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);

        if (meta != null)
        {
            var vm = new ItemViewModel(id, meta, amount, 100);
            // The lambda captures this vm, so clicking a row selects exactly that row.
            vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
            ViewModelList.Add(vm);
        }
    }

    /// <summary>
    /// Clears Selected on every row before setting it on vm, so at most one row is selected.
    /// _selectedItem must be assigned before SetTotalAmount runs, because that method returns early
    /// when it is null.
    /// </summary>
    private void OnClickItem(ItemViewModel vm)
    {
        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }
        
        vm.Selected = true;
        _selectedItem = vm;
        SelectedAmount = vm.Amount;
        SelectedDesc = vm.Meta.Desc;
        SelectedName = vm.Meta.Name;
        SelectedPrice = vm.Price;
        SelectedSprite = vm.Meta.Icon;
        ShowSBLabel = vm.ShowSBLabel;
        ShowXQLabel = vm.ShowXQLabel;
        Label = vm.Label;
        // SetTotalAmount recomputes with the previous SinglePrice, then SetSinglePrice recomputes
        // again, so TotalPrice ends as 1 × 1 = 1. On the first selection SinglePrice is still
        // null, which Convert.ToInt32 reads as 0, giving a brief TotalPrice of 0.
        SetTotalAmount(1);
        SetSinglePrice(1);

    }


    /// <summary>
    /// Commands are created here, so the bound command properties are null until OnStart has run.
    /// </summary>
    protected override void OnStart()
    {
        ViewModelList.Clear();
        SellCommand = new DelegateCommand(OnClickSell);
        ReceiveCommand = new DelegateCommand(OnClickReceive);
        AddAmountCommand = new DelegateCommand(OnAddAmount);
        ReduceAmountCommand = new DelegateCommand(OnReduceAmount);
        AddPriceCommand = new DelegateCommand(OnAddPrice);
        ReducePriceCommand = new DelegateCommand(OnReducePrice);

    }

    /// <summary>
    /// Sends only the selected row's Id with the recovery operation; the local list is not changed
    /// here.
    /// </summary>
    private void OnClickReceive()
    {
        if (_selectedItem != null)
        {
            Debug.LogFormat("取回 {0}", _selectedItem.Name);
            NetworkFactory.SendOperationEvent(OperationEventCode.CH_TRADE_RECOVERY_ROLE, _selectedItem.Id);
        }
    }

    /// <summary>
    /// Empty text is first treated as 1, so one press gives 0, which SetSinglePrice raises back to
    /// 1; "5" becomes 4.
    /// </summary>
    private void OnReducePrice()
    {
        if (string.IsNullOrEmpty(SinglePrice))
        {
            SinglePrice = "1";
        }
        
        var v = Convert.ToInt32(SinglePrice);
        v -= 1;
        SetSinglePrice(v);
    }

    /// <summary>
    /// Empty text counts as 1, so one press gives 2. No upper bound is applied to the unit price.
    /// </summary>
    private void OnAddPrice()
    {
        if (string.IsNullOrEmpty(SinglePrice))
        {
            SinglePrice = "1";
        }
        
        var v = Convert.ToInt32(SinglePrice);
        v += 1;
        SetSinglePrice(v);
    }
    
    /// <summary>
    /// SetTotalAmount keeps the result at least 1, so "1" stays "1" and "4" becomes 3.
    /// </summary>
    private void OnReduceAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount))
        {
            TotalAmount = "1";
        }
        
        var v = Convert.ToInt32(TotalAmount);
        v -= 1;
        SetTotalAmount(v);
    }
    
    /// <summary>
    /// Sends the selected row's Id together with TotalPrice (quantity × unit price); neither
    /// TotalAmount nor SinglePrice is sent on its own.
    /// </summary>
    private void OnClickSell()
    {
        if (_selectedItem != null)
        {
            Debug.LogFormat("resell price is "+TotalPrice);
            NetworkFactory.SendOperationEvent(OperationEventCode.CH_TRADE_RESELL_ROLE, _selectedItem.Id,TotalPrice);
        }
    }

    /// <summary>
    /// SetTotalAmount caps the result at the selected row's Amount, so with Amount 3, "3" stays
    /// "3".
    /// </summary>
    private void OnAddAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount))
        {
            TotalAmount = "1";
        }
        
        var v = Convert.ToInt32(TotalAmount);
        v += 1;
        SetTotalAmount(v);
    }
    
    /// <summary>
    /// Handler for the quantity input field. Empty input becomes 1, then the value is clamped like
    /// the buttons: "0" gives 1, and "50" with Amount 20 gives 20.
    /// </summary>
    public void OnAmountValueChanged(string v)
    {
        Debug.LogFormat("value changed to "+v);
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        var tempValue = Convert.ToInt32(v);
        SetTotalAmount(tempValue);
    }

    /// <summary>
    /// Handler for the price input field. Empty input becomes 1, and values of 0 or below are
    /// raised to 1 by SetSinglePrice.
    /// </summary>
    public void OnPriceValueChanged(string v)
    {
        Debug.LogFormat("price changed to "+v);
        
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        var tempValue = Convert.ToInt32(v);
        SetSinglePrice(tempValue);

    }

    /// <summary>
    /// Clamps the quantity to 1..Amount and writes it back as text, which overwrites what the user
    /// typed. The upper cap is checked last, so an Amount of 0 turns the quantity into 0.
    /// </summary>
    private void SetTotalAmount(int v)
    {
        if(_selectedItem == null)
            return;
        
        if (v <= 0)
        {
            v = 1;
        }

        if (v >= _selectedItem.Amount)
        {
            v = _selectedItem.Amount;
        }
        TotalAmount = v.ToString();
        UpdateTotalPrice();

    }
    /// <summary>
    /// Keeps the unit price at least 1. Unlike SetTotalAmount, it works without a selected row.
    /// </summary>
    private void SetSinglePrice(int v)
    {
        if (v <= 0)
        {
            v = 1;
        }
        SinglePrice = v.ToString();
        UpdateTotalPrice();

    }

    /// <summary>
    /// Recomputes the total from the two text properties, so "3" and "25" give 75. In C#'s default
    /// unchecked context, a product beyond int range wraps around.
    /// </summary>
    private void UpdateTotalPrice()
    {
        var amount = Convert.ToInt32(TotalAmount);
        var price = Convert.ToInt32(SinglePrice);
        Debug.LogFormat("amount={0},price={1}",amount,price);
        TotalPrice = amount * price;
    }
    /// <summary>
    /// Opens the view and records which row to preselect when the list reply arrives.
    /// </summary>
    public static void Show(ObjectId id)
    {
        Instance.View.Show(false);
        Instance.SelectedId = id;
    }

    /// <summary>
    /// Every show requests a fresh list, which 交易_列出已上架物品 handles.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.CH_TRADE_SELL_ROLE);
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

    #region 数据绑定

    private ICommand _sellCommand;

    /// <summary>
    /// Quantity is kept as text for the input field; SetTotalAmount always stores a clamped value
    /// here.
    /// </summary>
    private string _totalAmount;

    /// <summary>
    /// Unit price is kept as text for the input field; SetSinglePrice always stores a value of at
    /// least 1.
    /// </summary>
    private string _singlePrice;

    /// <summary>
    /// 总价
    /// </summary>
    private int _totalPrice;

    /// <summary>
    /// 数量
    /// </summary>
    private int _selectedAmount;

    /// <summary>
    /// 单价
    /// </summary>
    private int _selectedPrice;

    /// <summary>
    /// 选中物品的名称
    /// </summary>
    private string _selectedName;

    /// <summary>
    /// 选中物品的描述
    /// </summary>
    private string _selectedDesc;

    /// <summary>
    /// 选中物品的图标
    /// </summary>
    private string _selectedSprite;

    private bool _showSBLabel;
    
    private bool _showXQLabel;
    
    private string _label;
    
    
    /// <summary>
    /// Bound row list, cleared in OnStart and on every list reply.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    public ICommand SellCommand
    {
        get => _sellCommand;
        set => SetProperty(ref _sellCommand, value);
    }

    private ICommand _receiveCommand;
    public ICommand ReceiveCommand
    {
        get => _receiveCommand;
        set => SetProperty(ref _receiveCommand, value);
    }

    
    private ICommand _addAmountCommand;
    public ICommand AddAmountCommand
    {
        get => _addAmountCommand;
        set => SetProperty(ref _addAmountCommand, value);
    }

    private ICommand _reduceAmountCommand;
    public ICommand ReduceAmountCommand
    {
        get => _reduceAmountCommand;
        set => SetProperty(ref _reduceAmountCommand, value);
    }

    private ICommand _addPriceCommand;
    public ICommand AddPriceCommand
    {
        get => _addPriceCommand;
        set => SetProperty(ref _addPriceCommand, value);
    }

    private ICommand _reducePriceCommand;
    public ICommand ReducePriceCommand
    {
        get => _reducePriceCommand;
        set => SetProperty(ref _reducePriceCommand, value);
    }

    public string TotalAmount
    {
        get => _totalAmount;
        set => SetProperty(ref _totalAmount, value);
    }

    
    public string SinglePrice
    {
        get => _singlePrice;
        set => SetProperty(ref _singlePrice, value);
    }

    public int TotalPrice
    {
        get => _totalPrice;
        set => SetProperty(ref _totalPrice, value);
    }

    public int SelectedAmount
    {
        get => _selectedAmount;
        set => SetProperty(ref _selectedAmount, value);
    }

    public int SelectedPrice
    {
        get => _selectedPrice;
        set => SetProperty(ref _selectedPrice, value);
    }

    public string SelectedName
    {
        get => _selectedName;
        set => SetProperty(ref _selectedName, value);
    }

    public string SelectedDesc
    {
        get => _selectedDesc;
        set => SetProperty(ref _selectedDesc, value);
    }

    public string SelectedSprite
    {
        get => _selectedSprite;
        set => SetProperty(ref _selectedSprite, value);
    }

    public bool ShowSBLabel
    {
        get => _showSBLabel;
        set => SetProperty(ref _showSBLabel, value);
    }

    
    public bool ShowXQLabel
    {
        get => _showXQLabel;
        set => SetProperty(ref _showXQLabel, value);
    }
    
    public string Label
    {
        get => _label;
        set => SetProperty(ref _label, value);
    }
    #endregion

    /// <summary>
    /// One listed item: it keeps the server ObjectId and the PropObject meta, and derives its
    /// display fields from the meta once, in the constructor.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public ObjectId Id;
        public PropObject Meta;

        public ItemViewModel(ObjectId id,PropObject meta, int amount, int price)
        {
            Id = id;
            Meta = meta;
            Amount = amount;
            Name = meta.Name;
            Sprite = meta.Icon;
            Price = price;

            // The amount is shown only when Meta.Stack exceeds 1.
            if (Meta.Stack > 1)
            {
                ShowAmount = true;
            }
            else
            {
                ShowAmount = false;
            }

            // For "神兵" or "仙器" items, Label comes from the first SBObject or XQObject whose
            // PropTypeId equals Meta.Id. If none matches, Label stays null while the matching Show
            // flag is still set to true.
            if (Meta.FunctionTypeName == "神兵")
            {
                var sb = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == Meta.Id);

                Label = sb?.DisplayName;
                
                ShowSBLabel = true;
            }
            else if (Meta.FunctionTypeName == "仙器")
            {
                var xq = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == Meta.Id);

                Label = xq?.DisplayName;
                ShowXQLabel = true;
            }
        }

        #region 数据绑定

        private string _name;

        /// <summary>
        /// The constructor never sets Desc; OnClickItem reads Meta.Desc directly instead.
        /// </summary>
        private string _desc;

        private int _amount;

        private int _price;

        private bool _selected;

        private ICommand _clickCommand;

        private string _sprite;

        private bool _showSBLabel;

        private bool _showXQLabel;

        private string _label;
        
        private bool _showAmount;
        
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Desc
        {
            get => _desc;
            set => SetProperty(ref _desc, value);
        }

        public int Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        public int Price
        {
            get => _price;
            set => SetProperty(ref _price, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }

        public bool ShowSBLabel
        {
            get => _showSBLabel;
            set => SetProperty(ref _showSBLabel, value);
        }

        
        public bool ShowXQLabel
        {
            get => _showXQLabel;
            set => SetProperty(ref _showXQLabel, value);
        }
        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }
        
        public bool ShowAmount
        {
            get => _showAmount;
            set => SetProperty(ref _showAmount, value);
        }

        

        #endregion
    }
    
    
    /// <summary>
    /// Holds a category name with a click command and selection flag for binding.
    /// </summary>
    public class CategoryViewModel : BindableObject
    {
        public CategoryViewModel(string cName)
        {
            Category = cName;
        }
        #region 数据绑定

        private string _category;

        private ICommand _clickCommand;

        private bool _selected;
        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        #endregion
    }
    
    
    /// <summary>
    /// Same shape as CategoryViewModel: a name, a click command and a selection flag for binding.
    /// </summary>
    public class SubCategoryViewModel : BindableObject
    {
        public SubCategoryViewModel(string cName)
        {
            Category = cName;
        }
        #region 数据绑定

        private string _category;

        private ICommand _clickCommand;

        private bool _selected;
        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        #endregion
    }
    
    
}
