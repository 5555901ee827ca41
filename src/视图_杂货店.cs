/*
 * Drives the shop panel of one seller, picked by SellerName. OnStart builds a row view model for
 * each ShopItemObject of that seller, gives each row a click command and looks up the seller NPC.
 * A row click, or a server 选中道具_杂货 event that matches a row's PropId, selects that row and fills
 * the right-hand detail fields. The add, reduce and typed amount inputs all go through
 * SetTotalAmount, which keeps the amount between 1 and Amount and recomputes TotalPrice. The panel
 * closes by loading the "其他"/"default" node when the hero moves away from the seller or a map load
 * reports a different map.
 */
using System.Linq;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;
using ICommand = Peppermint.DataBinding.ICommand;

public class 视图_杂货店 : BaseViewModel<视图_杂货店>
{
    /// <summary>
    /// Holds one row per shop item of this seller; OnStart clears and refills it.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    public string SellerName;

    private NpcObject seller;

    /// <summary>
    /// The listeners are tied to the component's enabled state, so events stop arriving while it is
    /// disabled.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.选中道具_杂货, On选中道具_杂货);
        NetworkFactory.AddSubEventListener(SubEventCode.加载地图, On加载地图);
        HeroManager.OnHeroPositionChanged += OnHeroPositionChanged;
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.选中道具_杂货, On选中道具_杂货);
        NetworkFactory.RemoveSubEventListener(SubEventCode.加载地图, On加载地图);

        HeroManager.OnHeroPositionChanged -= OnHeroPositionChanged;
    }

    /// <summary>
    /// The panel closes when the hero is 5 or more units away on either axis. With the seller at
    /// (10,10), a hero at (14,16) differs by 6 on Y, so it closes.
    /// </summary>
    private void OnHeroPositionChanged(Vector p)
    {
        if (System.Math.Abs(p.X - seller.Position.X) >= 5 || System.Math.Abs(p.Y - seller.Position.Y) >= 5)
        {
            if (View.IsVisible) GraphNodeLoader.LoadNode("其他", "default");
        }
    }


    void On加载地图(ExitGames.Client.Photon.EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, (byte) ParameterCode.MapId, out byte mapId);
        // Leaving the seller's map closes the panel if it is visible.
        if (mapId != seller.Map.Id)
        {
            if (View.IsVisible) GraphNodeLoader.LoadNode("其他", "default");
        }
    }

    private void On选中道具_杂货(ExitGames.Client.Photon.EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, (byte) ParameterCode.PropId, out short propId);
        GameUtils.TryReadDic(response.Parameters, (byte) ParameterCode.ShopItemAmount, out int amount);

        Debug.LogFormat("--- 选中道具 " + propId);

        // Rows are matched on PropId, the id of the underlying prop, not on the shop entry Id; an
        // event with no match is ignored.
        var vm = this.ViewModelList.FirstOrDefault(p => p.PropId == propId);
        if (vm != null)
        {
            this.OnClickItem(vm);
        }
    }

    #region 右侧边栏


    private bool _showRightDetail;

    public bool ShowRightDetail
    {
        get { return _showRightDetail; }
        set { SetProperty(ref _showRightDetail, value, "ShowRightDetail"); }
    }


    protected void AddOne(ItemViewModel vm)
    {
        // The lambda captures this row's vm, so each row's command selects exactly that row.
        vm.ClickCommand = new DelegateCommand(() => this.OnClickItem(vm));
        this.ViewModelList.Add(vm);
    }


    protected void OnClickItem(ItemViewModel vm)
    {
        // Every row is deselected first, so at most one row is marked Selected.
        foreach (ItemViewModel row in ViewModelList)
        { 
            row.Selected = false;
        }

        vm.Selected = true;

        Id = vm.Id;
        PropName = vm.Name;
        Desc = vm.Desc;
        // Fixed upper limit for the purchase amount, which SetTotalAmount enforces.
        Amount = 99999;
        Sprite = vm.Sprite;

        // This must be set before SetTotalAmount, which does nothing while the detail panel is
        // hidden.
        ShowRightDetail = true;

        // SetTotalAmount already recomputes TotalPrice with the previous SinglePrice, so
        // SetSinglePrice has to follow to give the final total.
        SetTotalAmount(1);
        SetSinglePrice(vm.Price);
    }


    #region 增减数量


    private ICommand _addAmountCommand;
    public ICommand AddAmountCommand
    {
        get { return _addAmountCommand; }
        set { SetProperty(ref _addAmountCommand, value, "AddAmountCommand"); }
    }

    private ICommand _reduceAmountCommand;
    public ICommand ReduceAmountCommand
    {
        get { return _reduceAmountCommand; }
        set { SetProperty(ref _reduceAmountCommand, value, "ReduceAmountCommand"); }
    }
    #endregion

    private string _totalAmount;
    public string TotalAmount
    {
        get { return _totalAmount; }
        set { SetProperty(ref _totalAmount, value, "TotalAmount"); }
    }



    private string _singlePrice;
    public string SinglePrice
    {
        get { return _singlePrice; }
        set { SetProperty(ref _singlePrice, value, "SinglePrice"); }
    }

    private void SetSinglePrice(int v)
    {
        // Prices of zero or below are shown and charged as 1.
        if (v <= 0)
        {
            v = 1;
        }

        SinglePrice = v.ToString();
        UpdateTotalPrice();
    }

    /// <summary>
    /// An empty amount counts as 1, so the first press gives 2; text that isn't a number makes
    /// Convert.ToInt32 throw.
    /// </summary>
    private void OnAddAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount))
            TotalAmount = "1";
        int amount = System.Convert.ToInt32(TotalAmount);

        amount += 1;

        SetTotalAmount(amount);
    }

    /// <summary>
    /// Lowering from 1 yields 0, which SetTotalAmount raises back to 1.
    /// </summary>
    private void OnReduceAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount))
            TotalAmount = "1";
        int amount = System.Convert.ToInt32(TotalAmount);


        amount -= 1;

        SetTotalAmount(amount);
    }


    /// <summary>
    /// Clamps the amount to the range 1 to Amount: 0 becomes 1, and 100000 with Amount 99999
    /// becomes 99999.
    /// </summary>
    private void SetTotalAmount(int v)
    {
        if (ShowRightDetail == false)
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

    /// <summary>
    /// TotalAmount and SinglePrice are stored as strings and parsed back here; a null string
    /// converts to 0.
    /// </summary>
    private void UpdateTotalPrice()
    {
        int amount = System.Convert.ToInt32(TotalAmount);
        int price = System.Convert.ToInt32(SinglePrice);
        Debug.LogFormat("amount={0},price={1}", amount, price);
        TotalPrice = amount * price;
    }

    /// <summary>
    /// Handles text typed into the amount field; empty input becomes 1 and then takes the same
    /// clamped path as the buttons.
    /// </summary>
    public void OnAmountValueChanged(string v)
    {

        Debug.LogFormat("value changed to " + v);
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        int amount = System.Convert.ToInt32(v);

        SetTotalAmount(amount);
    }

    private int _totalPrice;
    public int TotalPrice
    {
        get { return _totalPrice; }
        set { SetProperty(ref _totalPrice, value, "TotalPrice"); }
    }

    private int _amount;
    public int Amount
    {
        get { return _amount; }
        set { SetProperty(ref _amount, value, "Amount"); }
    }


    private int _id;
    public int Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value, "Id"); }
    }


    private string _propName;
    public string PropName
    {
        get { return _propName; }
        set { SetProperty(ref _propName, value, "PropName"); }
    }



    private string _desc;
    public string Desc
    {
        get { return _desc; }
        set { SetProperty(ref _desc, value, "Desc"); }
    }

    private string _sprite;
    public string Sprite
    {
        get { return _sprite; }
        set { SetProperty(ref _sprite, value, "Sprite"); }
    }


    private ICommand _buyCommand;
    public ICommand BuyCommand
    {
        get { return _buyCommand; }
        set { SetProperty(ref _buyCommand, value, "BuyCommand"); }
    }


    #endregion

    /// <summary>
    /// Sends the shop entry Id, not the PropId, together with the parsed amount.
    /// </summary>
    public virtual void OnClickBuy()
    {
        NetworkFactory.SendOperation(OperationCode.购买道具, new object[]
        {
            this.Id, System.Convert.ToInt32(TotalAmount)
        });
    }


    public class ItemViewModel : BindableObject
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, "Id"); }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        private string _desc;

        public string Desc
        {
            get { return _desc; }
            set { SetProperty(ref _desc, value, "Desc"); }
        }

        private int _price;
        public int Price
        {
            get { return _price; }
            set { SetProperty(ref _price, value, "Price"); }
        }


        public short PropId;

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value, "Selected"); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
        }

        private string _sprite;
        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value, "Sprite"); }
        }




        private string _currencyName;

        public string CurrencyName
        {
            get { return _currencyName; }
            set { SetProperty(ref _currencyName, value, "CurrencyName"); }
        }



        private bool _isUiReady;
        public bool IsUiReady
        {
            get { return _isUiReady; }
            set { SetProperty(ref _isUiReady, value, "IsUiReady"); }
        }


        /// <summary>
        /// Copies the display fields from the shop row and its prop; the currency is shown as the
        /// enum's name.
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


    protected override void OnStart()
    {
        AddAmountCommand = new DelegateCommand(this.OnAddAmount);
        ReduceAmountCommand = new DelegateCommand(this.OnReduceAmount);
        BuyCommand = new DelegateCommand(OnClickBuy);


        this.ViewModelList.Clear();

        ShowRightDetail = false;


        // ToList takes a snapshot of the filtered rows before any are added to the list.
        foreach (var row in MetaTable<ShopItemObject>.ItemList.Where(p => p.SellerName == this.SellerName).ToList())
        {
            var vm = new ItemViewModel(row);
            AddOne(vm);
        }

        // The seller is the first NPC whose Name equals SellerName, or null when none matches.
        seller = MetaTable<NpcObject>.ItemList.FirstOrDefault(p =>p.Name==this.SellerName);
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
}
