/*
 * Shows a shop of items and lets the player choose a quantity and buy. Show(shopName) is static
 * and is also reached from a server sub-event. It loads the shop node, filters the ShopItemObject
 * meta table by ShopName and hands the matches to the shared instance, which rebuilds the rows
 * with the detail panel hidden. Clicking a row selects it, fills the detail fields, and resets the
 * quantity to 1 and the unit price to the item's price. Quantity is held as the string TotalAmount
 * and clamped by SetTotalAmount to the range 1..Amount. TotalPrice is recomputed as quantity times
 * SinglePrice, and buying sends the item Id with that quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_货币商店 : BaseViewModel<视图_货币商店>
{
    private string SellerName;

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.打开货币商店, On打开货币商店);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.打开货币商店, On打开货币商店);
    }

    private void On打开货币商店(EventData response)
    {
        // Key 1 of the event parameters carries the shop name.
        GameUtils.TryReadDic(response.Parameters, 1, out string shopName);
        Show(shopName);
    }

    public static void Show(string shopName)
    {
        Debug.LogFormat("--- " + shopName);
        // The node is loaded before the lookup, so it is loaded even when no items match.
        GraphNodeLoader.LoadNode("其他", "货币商店");

        // Exact name match. The rows appear in meta-table order.
        List<ShopItemObject> list = MetaTable<ShopItemObject>.ItemList.Where(p => p.ShopName == shopName).ToList();

        if (list.Count == 0)
        {
            Debug.LogError("未找到商店:" + shopName);
            return;
        }

        Instance.ShowItems(shopName, list);
    }

    private void ShowItems(string shopName, List<ShopItemObject> itemList)
    {
        ShopName = shopName;

        // Clearing the rows and hiding the detail panel drops any earlier selection. With
        // ShowRightDetail false, SetTotalAmount ignores quantity changes until an item is clicked.
        ViewModelList.Clear();
        ShowRightDetail = false;
        foreach (ShopItemObject item in itemList)
        {
            ItemViewModel vm = new ItemViewModel(item);
            AddOne(vm);
        }
    }

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new();

    private bool _showRightDetail;

    public bool ShowRightDetail
    {
        get { return _showRightDetail; }
        set
        {
            SetProperty(ref _showRightDetail, value);
        }
    }

    protected void AddOne(ItemViewModel vm)
    {
        // The lambda captures this vm, so each row's command selects its own item.
        vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
        ViewModelList.Add(vm);
    }

    protected void OnClickItem(ItemViewModel vm)
    {
        // Single selection: every row is deselected before the clicked one is marked.
        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }

        vm.Selected = true;

        Id = vm.Id;
        PropName = vm.Name;
        Desc = vm.Desc;

        // Upper bound for the quantity. SetTotalAmount lowers any larger request to this value.
        Amount = 99999;

        Sprite = vm.Sprite;
        ShowRightDetail = true;

        // ShowRightDetail is set true just above, so this call is not ignored. It computes
        // TotalPrice with the previous SinglePrice (a null string converts to 0), and
        // SetSinglePrice then recomputes it with the new price.
        SetTotalAmount(1);
        SetSinglePrice(vm.Price);
    }

    private ICommand _addAmountCommand;

    public ICommand AddAmountCommand
    {
        get { return _addAmountCommand; }
        set
        {
            SetProperty(ref _addAmountCommand, value);
        }
    }

    private ICommand _reduceAmountCommand;

    public ICommand ReduceAmountCommand
    {
        get { return _reduceAmountCommand; }
        set
        {
            SetProperty(ref _reduceAmountCommand, value);
        }
    }

    private string _shopName;

    public string ShopName
    {
        get { return _shopName; }
        set
        {
            SetProperty(ref _shopName, value);
        }
    }

    private string _totalAmount;

    public string TotalAmount
    {
        get { return _totalAmount; }
        set
        {
            SetProperty(ref _totalAmount, value);
        }
    }

    private string _singlePrice;

    public string SinglePrice
    {
        get { return _singlePrice; }
        set
        {
            SetProperty(ref _singlePrice, value);
        }
    }

    private int _totalPrice;

    public int TotalPrice
    {
        get { return _totalPrice; }
        set
        {
            SetProperty(ref _totalPrice, value);
        }
    }

    private int _amount;

    public int Amount
    {
        get { return _amount; }
        set
        {
            SetProperty(ref _amount, value);
        }
    }

    private int _id;

    public int Id
    {
        get { return _id; }
        set
        {
            SetProperty(ref _id, value);
        }
    }

    private string _propName;

    public string PropName
    {
        get { return _propName; }
        set
        {
            SetProperty(ref _propName, value);
        }
    }

    private string _desc;

    public string Desc
    {
        get { return _desc; }
        set
        {
            SetProperty(ref _desc, value);
        }
    }

    private string _sprite;

    public string Sprite
    {
        get { return _sprite; }
        set
        {
            SetProperty(ref _sprite, value);
        }
    }

    private ICommand _buyCommand;

    public ICommand BuyCommand
    {
        get { return _buyCommand; }
        set
        {
            SetProperty(ref _buyCommand, value);
        }
    }

    /// <summary>
    /// Sends the selected shop entry's Id and the quantity parsed from TotalAmount. It is virtual,
    /// so a subclass can replace the purchase call.
    /// </summary>
    public virtual void OnClickBuy()
    {
        NetworkFactory.SendOperation(OperationCode.购买, Id, Convert.ToInt32(TotalAmount));
    }

    protected override void OnStart()
    {
        // The quantity buttons and the buy button get their handlers here. Until then the bound
        // commands are null.
        AddAmountCommand = new DelegateCommand(OnAddAmount);
        ReduceAmountCommand = new DelegateCommand(OnReduceAmount);
        BuyCommand = new DelegateCommand(OnClickBuy);
    }

    protected override void OnShowStart()
    {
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


    public class ItemViewModel : BindableObject
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        private string _desc;

        public string Desc
        {
            get { return _desc; }
            set
            {
                SetProperty(ref _desc, value);
            }
        }

        private int _price;

        public int Price
        {
            get { return _price; }
            set
            {
                SetProperty(ref _price, value);
            }
        }

        /// <summary>
        /// Copies display data from the shop entry and its PropMeta. Id is the shop entry's id,
        /// which OnClickBuy sends, while PropId is the prop's own id.
        /// </summary>
        public ItemViewModel(ShopItemObject meta)
        {
            Id = meta.Id;
            Name = meta.PropMeta.Name;
            Desc = meta.PropMeta.Desc;
            PropId = meta.PropMeta.Id;
            Price = meta.Price;
            CurrencyName = meta.CurrencyType.ToString();
            Sprite = meta.PropMeta.Icon;
        }

        public short PropId;

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                SetProperty(ref _selected, value);
            }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set
            {
                SetProperty(ref _sprite, value);
            }
        }

        private string _currencyName;

        public string CurrencyName
        {
            get { return _currencyName; }
            set
            {
                SetProperty(ref _currencyName, value);
            }
        }

        private bool _isUiReady;

        public bool IsUiReady
        {
            get { return _isUiReady; }
            set
            {
                SetProperty(ref _isUiReady, value);
            }
        }
    }

    /// <summary>
    /// A price of zero or below is shown as 1. For example, price 0 becomes SinglePrice "1", so a
    /// quantity of 3 totals 3.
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

    private void OnAddAmount()
    {
        // Empty text counts as 1 before the increment, so the first press asks for 2.
        // SetTotalAmount then clamps the result to Amount.
        if (string.IsNullOrEmpty(TotalAmount))
        {
            TotalAmount = "1";
        }

        int i = Convert.ToInt32(TotalAmount);
        i++;
        SetTotalAmount(i);
    }

    private void OnReduceAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount))
        {
            TotalAmount = "1";
        }

        // Decrementing from 1 gives 0, which SetTotalAmount raises back to 1.
        int i = Convert.ToInt32(TotalAmount);
        i--;
        SetTotalAmount(i);
    }

    private void SetTotalAmount(int v)
    {
        // Ignored while no item is selected, so the buttons do nothing before a click.
        if (!ShowRightDetail)
        {
            return;
        }

        // Clamps to 1..Amount. With Amount 99999, a request of 0 becomes 1 and a request of 150000
        // becomes 99999. The clamped value is then written back as text and the price recomputed.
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
        // Both values are parsed from their display strings. A null string converts to 0, and
        // non-numeric text makes Convert.ToInt32 throw.
        int amount = Convert.ToInt32(TotalAmount);
        int price = Convert.ToInt32(SinglePrice);

        Debug.LogFormat("amount={0},price={1}", amount, price);

        TotalPrice = amount * price;
    }

    /// <summary>
    /// Handles typed quantity input. Empty text counts as 1, and the number then goes through the
    /// same clamping as the buttons. Non-numeric text makes Convert.ToInt32 throw.
    /// </summary>
    public void OnAmountValueChanged(string v)
    {
        Debug.LogFormat("value changed to " + v);

        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }

        int i = Convert.ToInt32(v);

        SetTotalAmount(i);
    }
}
