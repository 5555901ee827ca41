/*
 * Drives the screen where the player lists one of their unlisted items for sale, choosing a
 * quantity and a unit price. The view opens through the UIOpenSell server event or through Show,
 * which records the item to preselect. Each time the view is shown it sends a QueryItems request,
 * and the reply rebuilds ViewModelList and selects a row. Selecting a row copies its data into the
 * bound Selected* properties and resets quantity and price to 1. The plus/minus commands and the
 * input-changed handlers all go through SetTotalAmount and SetSinglePrice, which clamp the value
 * and recompute TotalPrice. OnClickSell then sends the selected id with the parsed quantity and
 * price.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Instance, View and SetProperty members used throughout this class come from
/// BaseViewModel&lt;T&gt;.
/// </summary>
public class 视图_交易_上架物品 : BaseViewModel<视图_交易_上架物品>
{
    /// <summary>
    /// Its shape (current text, character index, added character, returning the character to
    /// insert) matches Unity's InputField.onValidateInput delegate.
    /// </summary>
    private Func<string, int, char, char> playerNameValidate;

    /// <summary>
    /// Holds the current row. It stays null until the first OnClickItem, and while it is null
    /// SetTotalAmount and OnClickSell do nothing.
    /// </summary>
    private 视图_交易_上架物品.ItemViewModel _selectedItem;

    /// <summary>
    /// The item to preselect when the list reply arrives. If no row has this id, the first row is
    /// chosen instead.
    /// </summary>
    public ObjectId SelectedId;

    public Func<string, int, char, char> PlayerNameValidate
    {
        get
        {
            return this.playerNameValidate;
        }
        set
        {
            // SetProperty stores the value and raises the change notification that bound controls
            // listen to.
            base.SetProperty<Func<string, int, char, char>>(ref this.playerNameValidate, value, "PlayerNameValidate");
        }
    }

    private void OnEnable()
    {
        // The listeners exist only while the component is enabled, so events that arrive while it
        // is disabled are not handled here.
        NetworkFactory.AddSubEventListener(SubEventCode.QueryItems, new NetworkFactory.EventDelegate(this.交易_列出未上架物品));
        NetworkFactory.AddSubEventListener(SubEventCode.UIOpenSell, new NetworkFactory.EventDelegate(On界面_打开摆摊));
    }

    private void OnDisable()
    {
        // Removal builds new delegates from the same method groups. Delegate equality compares
        // target and method, so these match the instances added in OnEnable.
        NetworkFactory.RemoveSubEventListener(SubEventCode.QueryItems, new NetworkFactory.EventDelegate(this.交易_列出未上架物品));
        NetworkFactory.RemoveSubEventListener(SubEventCode.UIOpenSell, new NetworkFactory.EventDelegate(On界面_打开摆摊));
    }
    private void On界面_打开摆摊(ExitGames.Client.Photon.EventData response)
    {
        // Key 1 of the event carries the item id. Show opens the view and stores that id for
        // preselection.
        GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id);
        Show(id);
    }
    private void 交易_列出未上架物品(ExitGames.Client.Photon.EventData response)
    {
        // Key 1 holds a list of dictionaries, and each entry is then read with keys 1 to 3.
        GameUtils.TryReadDic(response.Parameters, 1, out IList list);
        Debug.LogFormat("交易_列出未上架物品 {0}", list.Count);
        // Clearing first means each reply replaces the whole list instead of appending to it.
        this.ViewModelList.Clear();
        foreach (Dictionary<byte, object> item in list)
        {
            GameUtils.TryReadDic(item, 1, out ObjectId id);
            GameUtils.TryReadDic(item, 2, out short propid);
            GameUtils.TryReadDic(item, 3, out int amount);
            AddItem(id, propid, amount);
        }
        // 默认选中第一个物品
        var find = this.ViewModelList.FirstOrDefault(p => p.Id == this.SelectedId) ?? this.ViewModelList.FirstOrDefault();
        if (find != null)
        {
            this.OnClickItem(find);
        }
    }

    private void AddItem(ObjectId id, short propTypeId, int amount)
    {
        // Rows whose type id has no PropObject entry are skipped, so ViewModelList can be shorter
        // than the reply.
        var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta != null)
        {
            // Every row gets a Price of 100. That value feeds SelectedPrice, not the editable
            // SinglePrice.
            var vm = new 视图_交易_上架物品.ItemViewModel(id, meta, amount, 100);
            // The lambda captures this vm, so each row's click command selects that row.
            vm.ClickCommand = new DelegateCommand(() => { this.OnClickItem(vm); });
            this.ViewModelList.Add(vm);
        }
    }
    private void OnClickItem(视图_交易_上架物品.ItemViewModel vm)
    {
        // Clearing every row first keeps exactly one row marked Selected.
        foreach (var item in this.ViewModelList)
        {
            item.Selected = false;
        }
        vm.Selected = true;
        // This must be assigned before SetTotalAmount runs, because that method returns early
        // while _selectedItem is null.
        this._selectedItem = vm;
        this.SelectedAmount = vm.Amount;
        this.SelectedDesc = vm.Meta.Desc;
        this.SelectedName = vm.Meta.Name;
        this.SelectedPrice = vm.Price;
        this.SelectedSprite = vm.Meta.Icon;
        this.ShowSBLabel = vm.ShowSBLabel;
        this.ShowXQLabel = vm.ShowXQLabel;
        this.Label = vm.Label;
        // Each selection resets quantity and price to 1. For example, picking a row with Amount 5
        // yields TotalAmount "1", SinglePrice "1" and TotalPrice 1.
        SetTotalAmount(1);
        SetSinglePrice(1);

    }
    protected override void OnStart()
    {

        // The commands exist only from OnStart onward, so bound buttons have no command before
        // then.
        this.SellCommand = new DelegateCommand(this.OnClickSell);
        this.AddAmountCommand = new DelegateCommand(this.OnAddAmount);
        this.ReduceAmountCommand = new DelegateCommand(this.OnReduceAmount);
        this.AddPriceCommand = new DelegateCommand(this.OnAddPrice);
        this.ReducePriceCommand = new DelegateCommand(this.OnReducePrice);
    }

    // 减小价格
    private void OnReducePrice()
    {
        // Empty text is treated as 1 before the decrement. SetSinglePrice raises anything below 1
        // back to 1, so pressing minus at "1" leaves "1".
        if (string.IsNullOrEmpty(this.SinglePrice))
        {
            this.SinglePrice = "1";
        }
        var currentValue = Convert.ToInt32(this.SinglePrice);
        currentValue--;
        SetSinglePrice(currentValue);
    }

    // 加大价格
    private void OnAddPrice()
    {
        if (string.IsNullOrEmpty(this.SinglePrice))
        {
            this.SinglePrice = "1";
        }
        // Non-numeric text makes Convert.ToInt32 throw a FormatException.
        var currentValue = Convert.ToInt32(this.SinglePrice);
        currentValue++;
        SetSinglePrice(currentValue);
    }
    private void OnReduceAmount()
    {
        if (string.IsNullOrEmpty(this.TotalAmount))
        {
            this.TotalAmount = "1";
        }
        // For example, "1" becomes 0 here, and SetTotalAmount clamps it back to 1.
        var currentValue = Convert.ToInt32(this.TotalAmount);
        currentValue--;
        SetTotalAmount(currentValue);


    }
    // 挂单
    private void OnClickSell()
    {
        // Without a selected row, nothing is sent.
        if (this._selectedItem != null)
        {
            Debug.LogFormat("出售 {0}", this._selectedItem.Name);
            // The values go in this order: item id, quantity, unit price. Quantity and price are
            // parsed from the bound text, which the setters have already clamped.
            var param = new object[]
            {
                this._selectedItem.Id,
                Convert.ToInt32(this.TotalAmount),
                Convert.ToInt32(this.SinglePrice),
            };
            NetworkFactory.SendOperationEvent(OperationEventCode.Sell, param);
        }
    }

    private void OnAddAmount()
    {
        if (string.IsNullOrEmpty(this.TotalAmount))
        {
            this.TotalAmount = "1";
        }
        // For example, with Amount 3 and TotalAmount "3", the value becomes 4 and SetTotalAmount
        // caps it back to 3.
        var currentValue = Convert.ToInt32(this.TotalAmount);
        currentValue++;
        SetTotalAmount(currentValue);
    }
    /// <summary>
    /// Takes the raw input text. Empty text becomes 1, and the result is clamped by SetTotalAmount
    /// rather than checked here.
    /// </summary>
    public void OnAmountValueChanged(string v)
    {
        Debug.LogFormat("value changed to " + v);
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        var currentValue = Convert.ToInt32(v);
        SetTotalAmount(currentValue);
    }
    /// <summary>
    /// Works the same way for the price. Empty text becomes 1 and values below 1 are raised to 1.
    /// </summary>
    public void OnPriceValueChanged(string v)
    {
        Debug.LogFormat("price changed to " + v);
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        var currentValue = Convert.ToInt32(v);
        SetSinglePrice(currentValue);
    }
    /// <summary>
    /// Clamps v into the range 1 to the row's Amount, then stores it as text. For example, 0
    /// becomes 1 and 7 with Amount 5 becomes 5. If Amount is 0, v is first raised to 1 and then
    /// capped to 0.
    /// </summary>
    private void SetTotalAmount(int v)
    {
        if (this._selectedItem == null)
        {
            return;
        }
        if (v <= 0)
        {
            v = 1;
        }
        if (v >= this._selectedItem.Amount)
        {
            v = this._selectedItem.Amount;
        }
        this.TotalAmount = v.ToString();
        Debug.LogFormat("this.TotalAmount is {0},{1},{2}", v, this._selectedItem.Amount, this.TotalAmount);
        this.UpdateTotalPrice();
    }
    /// <summary>
    /// Unlike SetTotalAmount, this has no upper bound and does not need a selected row.
    /// </summary>
    private void SetSinglePrice(int v)
    {


        if (v < 1)
        {
            v = 1;
        }

        this.SinglePrice = v.ToString();
        this.UpdateTotalPrice();
    }


    /// <summary>
    /// Recomputes from the two text properties, for example "3" times "25" gives 75.
    /// Convert.ToInt32 returns 0 for a null string, so before any quantity is set the total is 0.
    /// </summary>
    private void UpdateTotalPrice()
    {
        var amount = Convert.ToInt32(this.TotalAmount);
        var price = Convert.ToInt32(this.SinglePrice);
        this.TotalPrice = amount * price;
    }
    /// <summary>
    /// Static entry point that works on the shared Instance. SelectedId is set after View.Show(),
    /// so it must be in place before the QueryItems reply is handled.
    /// </summary>
    public static void Show(ObjectId id)
    {
        var view = 视图_交易_上架物品.Instance;
        view.View.Show();
        view.SelectedId = id;
    }

    protected override void OnShowStart()
    {
        // The list is requested again on every show, so it reflects the server's state at that
        // moment.
        NetworkFactory.SendOperationEvent(OperationEventCode.QueryItems);
    }
    // 加载完成
    protected override void OnShowFinished()
    {
    }

    // 开始隐藏
    protected override void OnHideStart()
    {

    }

    // 隐藏完成
    protected override void OnHideFinished()
    {

    }



    #region properties
    /// <summary>
    /// Filled by 交易_列出未上架物品 and bound to the item list. Its Selected flags are managed by
    /// OnClickItem.
    /// </summary>
    public Peppermint.DataBinding.ObservableList<ItemViewModel>
        ViewModelList
    { get; set; } = new Peppermint.DataBinding.ObservableList<ItemViewModel>();

    private Peppermint.DataBinding.ICommand _sellCommand;
    public Peppermint.DataBinding.ICommand SellCommand
    {
        get { return this._sellCommand; }
        set { base.SetProperty(ref this._sellCommand, value, "SellCommand"); }
    }

    private Peppermint.DataBinding.ICommand _addAmountCommand;
    public Peppermint.DataBinding.ICommand AddAmountCommand
    {
        get { return this._addAmountCommand; }
        set { base.SetProperty(ref this._addAmountCommand, value, "AddAmountCommand"); }
    }
    private Peppermint.DataBinding.ICommand _reduceAmountCommand;
    public Peppermint.DataBinding.ICommand ReduceAmountCommand
    {
        get { return this._reduceAmountCommand; }
        set { base.SetProperty(ref this._reduceAmountCommand, value, "ReduceAmountCommand"); }
    }


    private Peppermint.DataBinding.ICommand _addPriceCommand;
    public Peppermint.DataBinding.ICommand AddPriceCommand
    {
        get { return this._addPriceCommand; }
        set { base.SetProperty(ref this._addPriceCommand, value, "AddPriceCommand"); }
    }
    private Peppermint.DataBinding.ICommand _reducePriceCommand;
    public Peppermint.DataBinding.ICommand ReducePriceCommand
    {
        get { return this._reducePriceCommand; }
        set { base.SetProperty(ref this._reducePriceCommand, value, "ReducePriceCommand"); }
    }

    /// <summary>
    /// Quantity and price are kept as strings so they can bind directly to text inputs, while
    /// TotalPrice is an int.
    /// </summary>
    private string _totalAmount;
    public string TotalAmount
    {
        get { return this._totalAmount; }
        set { base.SetProperty(ref this._totalAmount, value, "TotalAmount"); }
    }
    private string _singlePrice;
    public string SinglePrice
    {
        get { return this._singlePrice; }
        set { base.SetProperty(ref this._singlePrice, value, "SinglePrice"); }
    }

    /// <summary>
    /// TotalPrice is only ever written by UpdateTotalPrice.
    /// </summary>
    private int _totalPrice;
    public int TotalPrice
    {
        get { return this._totalPrice; }
        set { base.SetProperty(ref this._totalPrice, value, "TotalPrice"); }
    }

    private int _selectedAmount;
    public int SelectedAmount
    {
        get { return this._selectedAmount; }
        set { base.SetProperty(ref this._selectedAmount, value, "SelectedAmount"); }
    }
    /// <summary>
    /// Copied from the row's Price by OnClickItem, and kept separate from the editable SinglePrice.
    /// </summary>
    private int _selectedPrice;
    public int SelectedPrice
    {
        get { return this._selectedPrice; }
        set { base.SetProperty(ref this._selectedPrice, value, "SelectedPrice"); }
    }
    private string _selectedName;
    public string SelectedName
    {
        get { return this._selectedName; }
        set { base.SetProperty(ref this._selectedName, value, "SelectedName"); }
    }
    private string _selectedDesc;
    public string SelectedDesc
    {
        get { return this._selectedDesc; }
        set { base.SetProperty(ref this._selectedDesc, value, "SelectedDesc"); }
    }
    private string _selectedSprite;
    public string SelectedSprite
    {
        get { return this._selectedSprite; }
        set { base.SetProperty(ref this._selectedSprite, value, "SelectedSprite"); }
    }

    /// <summary>
    /// Copied from the selected row in OnClickItem, along with ShowXQLabel and Label.
    /// </summary>
    private bool _showSBLabel;
    public bool ShowSBLabel
    {
        get { return this._showSBLabel; }
        set { base.SetProperty(ref this._showSBLabel, value, "ShowSBLabel"); }
    }
    private bool _showXQLabel;
    public bool ShowXQLabel
    {
        get { return this._showXQLabel; }
        set { base.SetProperty(ref this._showXQLabel, value, "ShowXQLabel"); }
    }
    private string _label;
    public string Label
    {
        get { return this._label; }
        set { base.SetProperty(ref this._label, value, "Label"); }
    }
    #endregion

    /// <summary>
    /// One bindable row of the item list, built from the item's server id, its PropObject metadata,
    /// its owned amount and a price.
    /// </summary>
    public class ItemViewModel : Peppermint.DataBinding.BindableObject
    {
        public ObjectId Id;
        public PropObject Meta;
        /// <summary>
        /// The display fields are taken from meta once, in this constructor. Later changes to meta
        /// are not reflected in the row.
        /// </summary>
        public ItemViewModel(ObjectId id, PropObject meta, int amount, int price)
        {
            this.Id = id;
            this.Meta = meta;
            this.Amount = amount;
            this.Name = meta.Name;
            this.Sprite = meta.Icon;
            this.Price = price;
            // Only items whose Stack is above 1 show their amount.
            if (this.Meta.Stack > 1)
            {
                this.ShowAmount = true;
            }
            else
            {
                this.ShowAmount = false;
            }
            // Only for these two FunctionTypeName values does the label come from the SBObject or
            // XQObject table entry with the same type id. Label is null when no entry matches, and
            // at most one of the two Show flags becomes true.
            if (this.Meta.FunctionTypeName == "神兵")
            {
                var sb = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == this.Meta.Id);
                this.Label = sb?.DisplayName;
                this.ShowSBLabel = true;
            }
            else if (this.Meta.FunctionTypeName == "仙器")
            {
                var xq = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == this.Meta.Id);
                this.Label = xq?.DisplayName;
                this.ShowXQLabel = true;
            }
        }
        #region properties

        private string _name;
        public string Name
        {
            get { return this._name; }
            set { base.SetProperty(ref this._name, value, "Name"); }
        }
        private string _desc;
        public string Desc
        {
            get { return this._desc; }
            set { base.SetProperty(ref this._desc, value, "Desc"); }
        }
        private int _amount;

        public int Amount
        {
            get { return this._amount; }
            set { base.SetProperty(ref this._amount, value, "Amount"); }
        }
        private int _price;
        public int Price
        {
            get { return this._price; }
            set { base.SetProperty(ref this._price, value, "Price"); }
        }
        private bool _selected;
        public bool Selected
        {
            get { return this._selected; }
            set { base.SetProperty(ref this._selected, value, "Selected"); }
        }
        private Peppermint.DataBinding.ICommand _clickCommand;
        public Peppermint.DataBinding.ICommand ClickCommand
        {
            get { return this._clickCommand; }
            set { base.SetProperty(ref this._clickCommand, value, "ClickCommand"); }
        }
        private string _sprite;
        public string Sprite
        {
            get { return this._sprite; }
            set { base.SetProperty(ref this._sprite, value, "Sprite"); }
        }

        private bool _showSBLabel;
        public bool ShowSBLabel
        {
            get { return this._showSBLabel; }
            set { base.SetProperty(ref this._showSBLabel, value, "ShowSBLabel"); }
        }
        private bool _showXQLabel;
        public bool ShowXQLabel
        {
            get { return this._showXQLabel; }
            set { base.SetProperty(ref this._showXQLabel, value, "ShowXQLabel"); }
        }

        private string _label;
        public string Label
        {
            get { return this._label; }
            set { base.SetProperty(ref this._label, value, "Label"); }
        }
        #endregion

        #region resource properties

        private bool _showAmount;
        public bool ShowAmount
        {
            get { return this._showAmount; }
            set { base.SetProperty(ref this._showAmount, value, "ShowAmount"); }
        }
        #endregion
    }

    /// <summary>
    /// A bindable tab entry with a name, a click command and a selection flag.
    /// </summary>
    public class CategoryViewModel : Peppermint.DataBinding.BindableObject
    {
        public CategoryViewModel(string cName)
        {
            this.Category = cName;
        }
        #region properties

        private string _category;
        public string Category
        {
            get { return this._category; }
            set { base.SetProperty(ref this._category, value, "Category"); }
        }
        private Peppermint.DataBinding.ICommand _clickCommand;
        public Peppermint.DataBinding.ICommand ClickCommand
        {
            get { return this._clickCommand; }
            set { base.SetProperty(ref this._clickCommand, value, "ClickCommand"); }
        }
        private bool _selected;
        public bool Selected
        {
            get { return this._selected; }
            set { base.SetProperty(ref this._selected, value, "Selected"); }
        }
        #endregion
    }

    /// <summary>
    /// Has the same shape as CategoryViewModel, with its own name, click command and selection
    /// flag.
    /// </summary>
    public class SubCategoryViewModel : Peppermint.DataBinding.BindableObject
    {
        public SubCategoryViewModel(string cName)
        {
            this.Category = cName;
        }
        #region properties

        private string _category;
        public string Category
        {
            get { return this._category; }
            set { base.SetProperty(ref this._category, value, "Category"); }
        }
        private Peppermint.DataBinding.ICommand _clickCommand;
        public Peppermint.DataBinding.ICommand ClickCommand
        {
            get { return this._clickCommand; }
            set { base.SetProperty(ref this._clickCommand, value, "ClickCommand"); }
        }
        private bool _selected;
        public bool Selected
        {
            get { return this._selected; }
            set { base.SetProperty(ref this._selected, value, "Selected"); }
        }
        #endregion
    }
}
