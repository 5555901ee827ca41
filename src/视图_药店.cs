/*
 * A shop view model that lists the entries a named NPC seller offers and handles buying one of
 * them. OnStart picks the ShopItemObject rows whose SellerName matches this component's
 * SellerName, wraps each in an ItemViewModel, and looks up the seller NPC. Selecting an entry
 * fills the detail properties and resets the quantity to 1. This happens through the entry's
 * ClickCommand or through a server event that names a prop id. The quantity buttons and the text
 * input all go through SetTotalAmount, which clamps the value and recomputes TotalPrice. The
 * proximity and map handlers compare against the seller found in OnStart, and they switch the UI
 * to another node while the shop is visible.
 */
using UnityEngine;
using System.Linq;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Hope.Common.Code;
using ExitGames.Client.Photon;
using Peppermint.DataBinding;
using System;

public class 视图_药店 : BaseViewModel<视图_药店>
{
    //NPC商人名称
    public string SellerName;


    /// <summary>
    /// The NPC whose Name equals SellerName. Its Position and Map decide when the open shop is
    /// closed.
    /// </summary>
    NpcObject seller;
    /// <summary>
    /// Entries for this seller, rebuilt on each OnStart. Each entry's ClickCommand selects itself
    /// through OnClickItem.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    #region 显示隐藏的属性

    bool _showRightDetail;
    /// <summary>
    /// Set true on the first selection. SetTotalAmount returns early while this is false, so the
    /// quantity buttons and the input do nothing before an entry is picked.
    /// </summary>
    public bool ShowRightDetail
    {
        get { return _showRightDetail; }
        set { SetProperty(ref _showRightDetail, value); }
    }

    #endregion

    #region 协议
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.选中道具_药店, On选中道具_药店);

        NetworkFactory.AddSubEventListener(SubEventCode.场景_加载地图, On加载地图);
        HeroManager.OnHeroPositionChanged += OnHeroPositionChanged;
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.选中道具_药店, On选中道具_药店);
        NetworkFactory.RemoveSubEventListener(SubEventCode.场景_加载地图, On加载地图);

        HeroManager.OnHeroPositionChanged -= OnHeroPositionChanged;
    }

    /// <summary>
    /// Leaves the shop once the hero is 5 or more units from the seller on either axis. For a
    /// seller at (10,10), a hero at (14,12) stays, while a hero at (15,10) differs by 5 on X and
    /// triggers the switch if the view is visible.
    /// </summary>
    void OnHeroPositionChanged(Hope.Common.Model.Vector p)
    {
        if (Mathf.Abs(p.X - seller.Position.X) < 5 && Mathf.Abs(p.Y - seller.Position.Y) < 5)
        {

        }
        else
        {
            if (View.IsVisible)
                GraphNodeLoader.LoadNode("其他", "default");
        }
    }

    /// <summary>
    /// Parameter 1 is the map id just loaded. Any map other than the seller's map closes a visible
    /// shop.
    /// </summary>
    void On加载地图(EventData response)
    {
        byte mapId;
        GameUtils.TryReadDic(response.Parameters, 1, out mapId);
        if (mapId != seller.Map.Id)
        {
            if (View.IsVisible)
                GraphNodeLoader.LoadNode("其他", "default");
        }
    }

    /// <summary>
    /// Lets the server select an entry. Parameter 1 is matched against PropId, not the shop entry
    /// Id, and the first match is selected exactly as a click would. An unknown prop id changes
    /// nothing.
    /// </summary>
    void On选中道具_药店(EventData response)
    {
        short propId;
        GameUtils.TryReadDic(response.Parameters, 1, out propId);
        int achieveId;
        GameUtils.TryReadDic(response.Parameters, 2, out achieveId);
        ItemViewModel vm = ViewModelList.FirstOrDefault(p => p.PropId == propId);
        if (vm != null)
        {
            OnClickItem(vm);
        }
    }
    #endregion





    /// <summary>
    /// 添加一个选项
    /// </summary>
    /// <param name="vm"></param>
    protected void AddOne(ItemViewModel vm)
    {
        // The lambda captures this vm, so each entry's command selects that entry.
        vm.ClickCommand = new DelegateCommand(() =>
        {
            OnClickItem(vm);
        });

        ViewModelList.Add(vm);
    }

    /// <summary>
    /// Clears every Selected flag before setting one, so at most one entry is marked. Amount is
    /// fixed at 99999 and serves as the quantity cap. ShowRightDetail is set before
    /// SetTotalAmount(1); otherwise that call would return without resetting the quantity.
    /// </summary>
    protected void OnClickItem(ItemViewModel vm)
    {
        foreach (var one in ViewModelList)
        {
            one.Selected = false;
        }
        vm.Selected = true;

        this.Id = vm.Id;
        this.PropName = vm.Name;
        this.Desc = vm.Desc;
        this.Amount = 99999;
        this.Sprite = vm.Sprite;

        this.ShowRightDetail = true;

        SetTotalAmount(1);


        SetSinglePrice(vm.Price);


    }

    public virtual void OnClickBuy()
    {
        // Sends the selected shop entry Id and the quantity parsed from TotalAmount.
        NetworkFactory.SendOperation(OperationCode.游戏_商店购买道具, this.Id, Convert.ToInt32(this.TotalAmount));
    }


    /// <summary>
    /// Clearing the list first keeps a repeated OnStart from duplicating entries. Commands are
    /// created here, so the bound buttons have no command before OnStart runs.
    /// </summary>
    protected override void OnStart()
    {
        AddAmountCommand = new DelegateCommand(OnAddAmount);
        ReduceAmountCommand = new DelegateCommand(OnReduceAmount);
        BuyCommand = new DelegateCommand(OnClickBuy);

        ViewModelList.Clear();
        ShowRightDetail = false;

        foreach (var valueObject in MetaTable<ShopItemObject>.ItemList.Where(p => p.SellerName == SellerName).ToList())
        {
            ItemViewModel itemViewModel = new ItemViewModel(valueObject);
            AddOne(itemViewModel);
        }

        // The first NPC with that name, or null if none has it.
        seller = MetaTable<NpcObject>.ItemList.FirstOrDefault(p => p.Name == SellerName);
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

    /// <summary>
    /// A price of 0 or less is shown as 1. For example, a price of 0 becomes "1", and the total is
    /// then recomputed from it.
    /// </summary>
    private void SetSinglePrice(int v)
    {
        if (v <= 0) v = 1;

        SinglePrice = v.ToString();
        UpdateTotalPrice();
    }

    /// <summary>
    /// Empty text counts as 1, so the first press gives 2. Values above Amount are clamped by
    /// SetTotalAmount.
    /// </summary>
    private void OnAddAmount()
    {
        if (string.IsNullOrEmpty(this.TotalAmount)) this.TotalAmount = "1";

        int amount = Convert.ToInt32(this.TotalAmount);
        amount++;
        SetTotalAmount(amount);
    }

    /// <summary>
    /// Reducing from 1 gives 0, which SetTotalAmount raises back to 1, so the quantity never drops
    /// below 1.
    /// </summary>
    void OnReduceAmount()
    {
        if (string.IsNullOrEmpty(this.TotalAmount)) this.TotalAmount = "1";

        int amount = Convert.ToInt32(this.TotalAmount);
        amount--;
        SetTotalAmount(amount);
    }

    /// <summary>
    /// Clamps to the range 1..Amount. For example, with Amount 99999 an input of 0 becomes 1 and
    /// 100000 becomes 99999.
    /// </summary>
    private void SetTotalAmount(int v)
    {
        if (!ShowRightDetail) return;

        if (v <= 0) v = 1;
        if (v >= this.Amount) v = this.Amount;

        this.TotalAmount = v.ToString();
        UnityEngine.Debug.LogFormat("this.TotalAmount is {0},{1},{2}", v, this.Amount, this.TotalAmount);
        UpdateTotalPrice();
    }

    /// <summary>
    /// Both values are parsed back from their bound strings. For example, a TotalAmount of "3" and
    /// a SinglePrice of "25" give a TotalPrice of 75.
    /// </summary>
    private void UpdateTotalPrice()
    {

        int amount = Convert.ToInt32(this.TotalAmount);
        int price = Convert.ToInt32(this.SinglePrice);
        UnityEngine.Debug.LogFormat("amount={0},price={1}", amount, price);
        this.TotalPrice = amount * price;
    }

    /// <summary>
    /// Handler for typed quantity. Empty text becomes 1. Text that is not a whole number makes
    /// Convert.ToInt32 throw before any property changes.
    /// </summary>
    public void OnAmountValueChanged(string v)
    {
        Debug.LogFormat("value changed to " + v);
        if (string.IsNullOrEmpty(v)) v = "1";

        int amount = Convert.ToInt32(v);
        SetTotalAmount(amount);
    }


    #region 绑定属性

    #region 购买数量
    ICommand _addAmountCommand;
    public ICommand AddAmountCommand
    {
        get { return _addAmountCommand; }
        set { SetProperty(ref _addAmountCommand, value); }
    }

    ICommand _reduceAmountCommand;
    public ICommand ReduceAmountCommand
    {
        get { return _reduceAmountCommand; }
        set { SetProperty(ref _reduceAmountCommand, value); }
    }


    /// <summary>
    /// Kept as a string so it can bind to a text field. It always holds a value already clamped by
    /// SetTotalAmount.
    /// </summary>
    string _totalAmount;
    /// <summary>
    /// 购买总数
    /// </summary>
    public string TotalAmount
    {
        get { return _totalAmount; }
        set { SetProperty(ref _totalAmount, value); }
    }
    #endregion

    #region 价格

    string _singlePrice;
    /// <summary>
    /// 单个价格
    /// </summary>
    public string SinglePrice
    {
        get { return _singlePrice; }
        set { SetProperty(ref _singlePrice, value); }
    }

    int _totalPrice;
    /// <summary>
    /// 总价格
    /// </summary>
    public int TotalPrice
    {
        get { return _totalPrice; }
        set { SetProperty(ref _totalPrice, value); }
    }

    /// <summary>
    /// Upper bound for the quantity, set to 99999 on every selection.
    /// </summary>
    int _amount;
    public int Amount
    {
        get { return _amount; }
        set { SetProperty(ref _amount, value); }
    }
    #endregion

    #region 选中道具信息
    /// <summary>
    /// Shop entry Id of the current selection, sent by OnClickBuy.
    /// </summary>
    int _id;
    public int Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value); }
    }

    string _propName;
    public string PropName
    {
        get
        {
            return _propName;
        }

        set
        {
            SetProperty(ref _propName, value);
        }
    }

    string _desc;
    public string Desc
    {
        get { return _desc; }
        set { SetProperty(ref _desc, value); }
    }


    string _sprite;
    public string Sprite
    {
        get { return _sprite; }
        set
        {
            SetProperty(ref _sprite, value);
        }
    }

    ICommand _buyCommand;
    public ICommand BuyCommand
    {
        get { return _buyCommand; }
        set { SetProperty(ref _buyCommand, value); }
    }

    #endregion
    #endregion


    /// <summary>
    /// One bindable shop row. Id is the shop entry id used for buying, while PropId is the prop's
    /// own id used to match server selection events.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public short PropId;
        /// <summary>
        /// 道具编号
        /// </summary>
        int _id;
        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        /// <summary>
        /// 道具名称
        /// </summary>
        string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// 道具详情
        /// </summary>
        string _desc;
        public string Desc
        {
            get { return _desc; }
            set { SetProperty(ref _desc, value); }
        }

        /// <summary>
        /// 道具图标
        /// </summary>
        string _sprite;
        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }

        /// <summary>
        /// 价格
        /// </summary>
        int _price;
        public int Price
        {
            get { return _price; }
            set { SetProperty(ref _price, value); }
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        /// <summary>
        /// 点击命令
        /// </summary>
        ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }


        /// <summary>
        /// 货币名称
        /// </summary>
        string _currencyName;
        public string CurrencyName
        {
            get { return _currencyName; }
            set
            {
                SetProperty(ref _currencyName, value);
            }
        }

        bool _isUiReady;
        public bool IsUiReady
        {
            get { return _isUiReady; }
            set { SetProperty(ref _isUiReady, value); }
        }

        /// <summary>
        /// Copies name, description, icon and prop id from the entry's PropMeta, and price and
        /// currency from the entry itself. CurrencyName is the enum's name text.
        /// </summary>
        public ItemViewModel(ShopItemObject meta)
        {
            this.Id = meta.Id;
            this.Name = meta.PropMeta.Name;
            this.Desc = meta.PropMeta.Desc;
            this.PropId = meta.PropMeta.Id;
            this.Price = meta.Price;
            this.CurrencyName = meta.CurrencyType.ToString();
            this.Sprite = meta.PropMeta.Icon;
        }
    }
}
