/*
 * Drives the bindable state of a shop screen. When the screen is shown it asks the server for the
 * item list and turns each returned entry into an ItemViewModel, joined with the local
 * ShopItemObject metadata. Item-update events keep those entries current. Clicking an entry copies
 * its data into the right-hand detail fields. The add, reduce and typed-amount paths all go
 * through SetTotalAmount, which clamps the quantity and then recomputes TotalPrice from
 * TotalAmount and SinglePrice. Buying sends the selected Id and the quantity to the server, and
 * the network listeners exist only between OnEnable and OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;
using Object = UnityEngine.Object;

public class 视图_商城 : BaseViewModel<视图_商城>
{
    public LocalGameSettings.PublishType PublishType => GameManager.LocalSettings.发布类型;

    /// <summary>
    /// Rebuilt from scratch on each list response, and searched by Id when an update event arrives.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    /// <summary>
    /// Stays false until an item is clicked and is reset by OnShowStart; while it is false,
    /// SetTotalAmount changes nothing.
    /// </summary>
    private bool _showRightDetail;

    public bool ShowRightDetail
    {
        get => _showRightDetail;
        set => this.SetProperty(ref _showRightDetail, value);
    }

    /// <summary>
    /// One row per shop entry. The constructor fills the display fields, and the server-supplied
    /// counters are assigned after construction.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private short _id;

        private string _name;

        private string _desc;

        private int _price;
        private int _buyAmount;
        private int _globalMax;
        private int _personalMax;
        private int _stock;
        private int _freeAmount;
        private bool _showBuyAmount;
        private bool _selected;
        private ICommand _clickCommand;
        private string _sprite;
        private string _currencyName;
        private bool _isUiReady;

        /// <summary>
        /// The price comes from the server response rather than from meta, and the other display
        /// fields are read through meta.PropMeta, so both must be non-null.
        /// </summary>
        public ItemViewModel(ShopItemObject meta, int price)
        {
            Id = (short)meta.Id;
            Name = meta.PropMeta.Name;
            Desc = meta.PropMeta.Desc;
            Price = price;
            CurrencyName = meta.CurrencyType.ToString();

            Sprite = meta.PropMeta.Icon;
        }

        public short Id
        {
            get => _id;
            set => this.SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => this.SetProperty(ref _name, value);
        }

        public string Desc
        {
            get => _desc;
            set => this.SetProperty(ref _desc, value);
        }

        public int Price
        {
            get => _price;
            set => this.SetProperty(ref _price, value);
        }

        public int BuyAmount
        {
            get => _buyAmount;
            set => this.SetProperty(ref _buyAmount, value);
        }

        public int GlobalMax
        {
            get => _globalMax;
            set => this.SetProperty(ref _globalMax, value);
        }

        public int PersonalMax
        {
            get => _personalMax;
            set => this.SetProperty(ref _personalMax, value);
        }

        public int Stock
        {
            get => _stock;
            set => this.SetProperty(ref _stock, value);
        }

        public int FreeAmount
        {
            get => _freeAmount;
            set => this.SetProperty(ref _freeAmount, value);
        }


        public bool ShowBuyAmount
        {
            get => _showBuyAmount;
            set => this.SetProperty(ref _showBuyAmount, value);
        }

        public bool Selected
        {
            get => _selected;
            set => this.SetProperty(ref _selected, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => this.SetProperty(ref _clickCommand, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => this.SetProperty(ref _sprite, value);
        }

        public string CurrencyName
        {
            get => _currencyName;
            set => this.SetProperty(ref _currencyName, value);
        }

        public bool IsUiReady
        {
            get => _isUiReady;
            set => this.SetProperty(ref _isUiReady, value);
        }
    }

    /// <summary>
    /// Removes the same two handlers that OnEnable adds, so a disabled view receives no shop
    /// events.
    /// </summary>
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.StoreGetItemList, On官方商城_获取列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.StoreItemUpdate, On官方商城_物品更新);
    }

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.StoreGetItemList, On官方商城_获取列表);
        NetworkFactory.AddSubEventListener(SubEventCode.StoreItemUpdate, On官方商城_物品更新);
    }

    private void On官方商城_物品更新(EventData response)
    {
        // Keys 1 to 6 use the same layout as each entry of the list response.
        GameUtils.TryReadDic(response.Parameters, 1, out short shopItemId);
        GameUtils.TryReadDic(response.Parameters, 2, out int price);
        GameUtils.TryReadDic(response.Parameters, 3, out int buyAmount);
        GameUtils.TryReadDic(response.Parameters, 4, out int globalMax);
        GameUtils.TryReadDic(response.Parameters, 5, out int personalMax);
        GameUtils.TryReadDic(response.Parameters, 6, out int stock);
        // An update for an Id that is not in the current list is ignored.
        var item = ViewModelList.FirstOrDefault(p => p.Id == shopItemId);
        if (item != null)
        {
            item.Price = price;
            item.BuyAmount = buyAmount;
            item.GlobalMax = globalMax;
            item.PersonalMax = personalMax;
            item.FreeAmount = personalMax - buyAmount;
            // Unlike the list response, an update shows the buy amount without checking GlobalMax.
            item.ShowBuyAmount = true;
            item.Stock = stock;
        }
    }

    private void On官方商城_获取列表(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList arr);
        // Clearing first means a repeated list response replaces the rows instead of appending to
        // them.
        ViewModelList.Clear();

        // Each element is cast to Dictionary<byte,object>, and an element of any other type throws
        // InvalidCastException.
        foreach (Dictionary<byte,object> responseParameter in arr)
        {
            GameUtils.TryReadDic(responseParameter, 1, out short shopItemId);
            GameUtils.TryReadDic(responseParameter, 2, out int price);
            GameUtils.TryReadDic(responseParameter, 3, out int buyAmount);
            GameUtils.TryReadDic(responseParameter, 4, out int globalMax);
            GameUtils.TryReadDic(responseParameter, 5, out int personalMax);
            GameUtils.TryReadDic(responseParameter, 6, out int stock);

            // Entries with no local metadata are logged and skipped, so the list can be shorter
            // than the server array.
            var _shopItem = MetaTable<ShopItemObject>.ItemList.FirstOrDefault(p => p.Id == shopItemId);
            if (_shopItem == null)
            {
                Debug.LogFormat($"没有找到 {shopItemId}");
                continue;
            }

            var vm = new ItemViewModel(_shopItem, price)
            {
                BuyAmount = buyAmount,
                ShowBuyAmount = true,
                GlobalMax = globalMax,
                PersonalMax = personalMax,
                FreeAmount = personalMax - buyAmount,
                Stock = stock
            };
            // Replaces the true set by the initializer. For example, GlobalMax 999999999 hides the
            // buy amount, while 100 shows it.
            vm.ShowBuyAmount = vm.GlobalMax < 999999999;
            AddOne(vm);
        }
    }

    protected override void OnStart()
    {
        // The commands are created once here, not on every show.
        AddAmountCommand = new DelegateCommand(OnAddAmount);
        ReduceAmountCommand = new DelegateCommand(OnReduceAmount);
        BuyCommand = new DelegateCommand(OnClickBuy);
    }

    protected override void OnShowStart()
    {
        ShowRightDetail = false;
        // The reply arrives asynchronously through the listener that OnEnable registered.
        NetworkFactory.SendOperationEvent(OperationEventCode.StoreGetItemList);
    }


    public void TestAdd()
    {
        // 测试数据
        var testData = new ItemViewModel(MetaTable<ShopItemObject>.ItemList.FirstOrDefault(p => p.Id == 204), 1);
        ViewModelList.Add(testData);
    }

    protected void AddOne(ItemViewModel vm)
    {
        // The lambda captures this vm, so each row's command selects its own entry.
        vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
        Debug.LogFormat("添加 " + vm.Name);
        ViewModelList.Add(vm);
    }

    protected void OnClickItem(ItemViewModel vm)
    {
        // Clears every row first, so only the clicked row ends up Selected.
        foreach (ItemViewModel viewModel in ViewModelList)
        {
            viewModel.Selected = false;
        }

        vm.Selected = true;
        Id = vm.Id;
        PropName = vm.Name;
        Desc = vm.Desc;
        // Amount is the upper bound that SetTotalAmount clamps to.
        Amount = 99999;
        Sprite = vm.Sprite;
        ShowRightDetail = true;
        // Must come after ShowRightDetail = true, or SetTotalAmount returns without doing
        // anything. Its UpdateTotalPrice still sees the previous SinglePrice (null on the first
        // click, which converts to 0), and the SetSinglePrice call below recomputes the total with
        // this item's price.
        SetTotalAmount(1);
        SetSinglePrice(vm.Price);
    }


    public virtual void OnClickBuy()
    {
        // TotalAmount is parsed with Convert.ToInt32, where null gives 0.
        NetworkFactory.SendOperationEvent(OperationEventCode.StoreBuyShopItem, Id, Convert.ToInt32(TotalAmount));
    }

    protected override void OnShowFinished()
    {
    }

    //离开
    protected override void OnHideStart()
    {
    }

    //离开完成
    protected override void OnHideFinished()
    {
    }

    /// <summary>
    /// Non-positive prices become 1, for example 0 becomes "1", so the total is never lower than
    /// the quantity.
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
    /// An empty TotalAmount counts as 1, so the first press gives 2.
    /// </summary>
    private void OnAddAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount))
        {
            TotalAmount = "1";
        }
        var oldAmount = Convert.ToInt32(TotalAmount);
        oldAmount++;
        SetTotalAmount(oldAmount);
    }

    /// <summary>
    /// For example, "1" drops to 0 and SetTotalAmount clamps it back to 1.
    /// </summary>
    private void OnReduceAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount))
        {
            TotalAmount = "1";
        }
        var oldAmount = Convert.ToInt32(TotalAmount);
        oldAmount--;
        SetTotalAmount(oldAmount);
    }

    /// <summary>
    /// Clamps in a fixed order: first up to 1, then down to Amount. For example, -3 becomes 1, and
    /// 100000 with Amount 99999 becomes 99999.
    /// </summary>
    private void SetTotalAmount(int v)
    {
        if (!ShowRightDetail)
        {
            return;
        }
        if (v <= 0)
        {
            v = 1;
        }

        if (v >= Amount)
        {
            v = Amount;
        }
        TotalAmount = v.ToString();
        Debug.LogFormat("this.TotalAmount is {0},{1},{2}", v, Amount, TotalAmount);
        UpdateTotalPrice();
    }

    private void UpdateTotalPrice()
    {
        // Both values are kept as strings for binding and parsed back here. Under Convert.ToInt32,
        // null gives 0 and non-numeric text throws FormatException.
        var amount = Convert.ToInt32(TotalAmount);
        var price = Convert.ToInt32(SinglePrice);
        Debug.LogFormat("amount={0},price={1}", amount, price);
        TotalPrice = amount * price;
    }

    /// <summary>
    /// Takes typed text, treats empty text as 1, then applies the same clamping as the buttons.
    /// </summary>
    public void OnAmountValueChanged(string v)
    {
        Debug.LogFormat("value changed to "+v);
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        var amount = Convert.ToInt32(v);
        SetTotalAmount(amount);
    }

    private ICommand _addAmountCommand;

    public ICommand AddAmountCommand
    {
        get => _addAmountCommand;
        set => this.SetProperty(ref _addAmountCommand, value);
    }

    private ICommand _reduceAmountCommand;

    public ICommand ReduceAmountCommand
    {
        get => _reduceAmountCommand;
        set => this.SetProperty(ref _reduceAmountCommand, value);
    }

    /// <summary>
    /// Stored as text so that it can back an input field, and every numeric use parses it again.
    /// </summary>
    private string _totalAmount;

    public string TotalAmount
    {
        get => _totalAmount;
        set => this.SetProperty(ref _totalAmount, value);
    }


    private string _singlePrice;

    public string SinglePrice
    {
        get => _singlePrice;
        set => this.SetProperty(ref _singlePrice, value);
    }


    private int _totalPrice;

    public int TotalPrice
    {
        get => _totalPrice;
        set => this.SetProperty(ref _totalPrice, value);
    }



    /// <summary>
    /// Set to 99999 when an item is clicked and used as the quantity cap.
    /// </summary>
    private int _amount;

    public int Amount
    {
        get => _amount;
        set => this.SetProperty(ref _amount, value);
    }

    /// <summary>
    /// The Id of the clicked item, which OnClickBuy sends with the quantity.
    /// </summary>
    private short _id;

    public short Id
    {
        get => _id;
        set => this.SetProperty(ref _id, value);
    }

    private string _propName;

    public string PropName
    {
        get => _propName;
        set => this.SetProperty(ref _propName, value);
    }

    private string _desc;

    public string Desc
    {
        get => _desc;
        set => this.SetProperty(ref _desc, value);
    }

    private string _sprite;

    public string Sprite
    {
        get => _sprite;
        set => this.SetProperty(ref _sprite, value);
    }

    private ICommand _buyCommand;

    public ICommand BuyCommand
    {
        get => _buyCommand;
        set => this.SetProperty(ref _buyCommand, value);
    }
}
