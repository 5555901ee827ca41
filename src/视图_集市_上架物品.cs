/*
 * Lets the player pick one of their not-yet-listed items, set a quantity and a unit price, and put
 * it on the exchange. Opening the view requests those items from the server. The reply handler
 * rebuilds ViewModelList and reselects the previous row or the first one through OnClickItem.
 * OnClickItem copies that row into the Selected* properties and resets quantity and price to 1.
 * The plus/minus commands and the text callbacks all go through SetTotalAmount and SetSinglePrice,
 * which clamp the value and recompute TotalPrice, and OnClickSell parses the text again before
 * sending.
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
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class 视图_集市_上架物品 : BaseViewModel<视图_集市_上架物品>
{
    /// <summary>
    /// Bindable character validator with the same shape as UnityEngine.UI.InputField's validation
    /// callback: current text, insertion index and added char in, the char to insert out.
    /// </summary>
    private Func<string, int, char, char> playerNameValidate;
    public Func<string, int, char, char> PlayerNameValidate
    {
        get => playerNameValidate;
        set
        {
            SetProperty(ref playerNameValidate, value);
        }
    }

    /// <summary>
    /// One row of the item list; Id is the server object id that OnClickSell sends, and Meta is the
    /// static prop definition looked up by type id.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public ObjectId Id;
        public PropObject Meta;
        private string _name;
        private string _desc;
        private int _amount;
        private int _price;
        private bool _selected;
        private ICommand _clickCommand;
        private string _sprite;

        public ItemViewModel(ObjectId id, PropObject meta, int amount, int price)
        {
            Id = id;
            Meta = meta;
            Amount = amount;
            Name = meta.Name;
            Sprite = meta.Icon;
            Price = price;
        }

        public string Name { get => _name; set { SetProperty(ref _name, value); } }
        public string Desc { get => _desc; set { SetProperty(ref _desc, value); } }
        public int Amount { get => _amount; set { SetProperty(ref _amount, value); } }
        public int Price { get => _price; set { SetProperty(ref _price, value); } }
        public bool Selected { get => _selected; set { SetProperty(ref _selected, value); } }
        public ICommand ClickCommand { get => _clickCommand; set { SetProperty(ref _clickCommand, value); } }
        public string Sprite { get => _sprite; set { SetProperty(ref _sprite, value); } }
    }
    public class CategoryViewModel : BindableObject
    {
        private string _category;
        private ICommand _clickCommand;
        private bool _selected;

        public CategoryViewModel(string cName)
        {
            Category = cName;
        }
        public string Category { get => _category; set { SetProperty(ref _category, value); } }
        public ICommand ClickCommand { get => _clickCommand; set { SetProperty(ref _clickCommand, value); } }
        public bool Selected { get => _selected; set { SetProperty(ref _selected, value); } }

    }
    public class SubCategoryViewModel : BindableObject
    {
        private string _category;
        private ICommand _clickCommand;
        private bool _selected;

        public SubCategoryViewModel(string cName)
        {
            Category = cName;
        }
        public string Category { get => _category; set { SetProperty(ref _category, value); } }
        public ICommand ClickCommand { get => _clickCommand; set { SetProperty(ref _clickCommand, value); } }
        public bool Selected { get => _selected; set { SetProperty(ref _selected, value); } }
    }

    /// <summary>
    /// Cleared and refilled on every server reply rather than patched, so row identity does not
    /// carry across refreshes; SelectedId bridges that.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// _selectedItem is the row the quantity and price controls act on; SelectedId is kept as an
    /// ObjectId so the same object can be found again after the list is rebuilt.
    /// </summary>
    private ItemViewModel _selectedItem;
    public ObjectId SelectedId;

    void OnEnable()
    {
        // Registered on enable and removed on disable so a hidden view stops receiving replies and
        // the handler is never registered twice.
        NetworkFactory.AddSubEventListener(SubEventCode.集市_获取未上架物品, On集市_获取未上架物品);
    }


    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.集市_获取未上架物品, On集市_获取未上架物品);
    }

    /// <summary>
    /// Each entry of the Data list is a dictionary keyed 1 = object id, 2 = prop type id, 3 =
    /// amount held.
    /// </summary>
    void On集市_获取未上架物品(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Data, out IList data);
        Debug.LogFormat("On集市_获取未上架物品 {0}", data.Count);
        ViewModelList.Clear();
        foreach (Dictionary<byte, object> obj in data)
        {
            GameUtils.TryReadDic(obj, (byte)1, out ObjectId id);
            GameUtils.TryReadDic(obj, (byte)2, out short propTypeId);
            GameUtils.TryReadDic(obj, (byte)3, out int amount);
            AddItem(id, propTypeId, amount);
        }

        // Prefer the row with the same ObjectId as before the refresh, otherwise the first row; on
        // an empty list the previous Selected* values are left as they were.
        var selected = ViewModelList.FirstOrDefault(p => p.Id == SelectedId) ?? ViewModelList.FirstOrDefault();
        if (selected != null)
        {
            OnClickItem(selected);
        }
    }

    void AddItem(ObjectId id, short propTypeId, int amount)
    {
        // Rows whose type id has no PropObject entry are skipped; each row starts with Price 100,
        // which only feeds SelectedPrice, while the editable unit price lives in SinglePrice.
        var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta != null)
        {
            var item = new ItemViewModel(id, meta, amount, 100);
            // The lambda captures this row instance, so its click selects exactly this row.
            item.ClickCommand = new DelegateCommand(() =>
            {
                OnClickItem(item);
            });
            ViewModelList.Add(item);
        }
    }

    /// <summary>
    /// Clears every Selected flag first so only one row is highlighted, and sets _selectedItem
    /// before SetTotalAmount, which returns early without it and clamps against its Amount.
    /// </summary>
    void OnClickItem(ItemViewModel vm)
    {

        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }
        vm.Selected = true;
        _selectedItem = vm;
        SelectedId = vm.Id;

        SelectedAmount = vm.Amount;
        SelectedDesc = vm.Meta.Desc;
        SelectedName = vm.Meta.Name;
        SelectedPrice = vm.Price;
        SelectedSprite = vm.Meta.Icon;
        // Quantity and price restart at 1 on each selection; SetSinglePrice runs second, so the
        // TotalPrice left behind uses the already clamped quantity.
        SetTotalAmount(1);
        SetSinglePrice(1);
    }

    /// <summary>
    /// Commands are created here rather than in field initializers, since the delegates point at
    /// instance methods.
    /// </summary>
    protected override void OnStart()
    {
        SellCommand = new DelegateCommand(OnClickSell);
        AddAmountCommand = new DelegateCommand(OnAddAmount);
        ReduceAmountCommand = new DelegateCommand(OnReduceAmount);
        AddPriceCommand = new DelegateCommand(OnAddPrice);
        ReducePriceCommand = new DelegateCommand(OnReducePrice);

    }

    /// <summary>
    /// Empty text counts as 1; any result of 0 or less is lifted to 1 by SetSinglePrice, e.g. 0.5 -
    /// 1 = -0.5 gives 1.
    /// </summary>
    private void OnReducePrice()
    {
        if (string.IsNullOrEmpty(SinglePrice))
        {
            SinglePrice = "1";
        }
        float v = Convert.ToSingle(SinglePrice);
        v -= 1f;
        SetSinglePrice(v);
    }

    /// <summary>
    /// Empty text counts as 1, so the first press gives 2; "2.5" becomes 3.5 and is then truncated
    /// to two decimals.
    /// </summary>
    private void OnAddPrice()
    {
        if (string.IsNullOrEmpty(SinglePrice))
        {
            SinglePrice = "1";
        }
        float v = Convert.ToSingle(SinglePrice);
        v += 1f;
        SetSinglePrice(v);
    }

    /// <summary>
    /// The result is clamped by SetTotalAmount to between 1 and the selected row's Amount.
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
    /// Both strings are parsed again because they can hold typed text; a parse error or overflow is
    /// caught and shown as a bubble message instead of sending the object id, quantity and unit
    /// price.
    /// </summary>
    private void OnClickSell()
    {
        if (_selectedItem != null)
        {
            Debug.LogFormat("出售 {0}", _selectedItem.Name);
            try
            {
                int amount = Convert.ToInt32(TotalAmount);
                float singlePrice = Convert.ToSingle(SinglePrice);
                Debug.LogFormat("寄售单价=" + singlePrice);
                NetworkFactory.SendOperationEvent(OperationEventCode.入驻交易所, _selectedItem.Id, amount, singlePrice);
            }
            catch (Exception)
            {
                视图_冒泡消息.ShowMessage("输入有误");
            }
        }
    }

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
    /// Takes raw text from outside; empty text counts as 1, and e.g. "50" on a stack of 20 ends up
    /// as "20".
    /// </summary>
    public void OnAmountValueChanged(string v)
    {
        Debug.LogFormat("value changed to " + v);
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        var n = Convert.ToInt32(v);
        SetTotalAmount(n);
    }

    public void OnPriceValueChanged(string v)
    {
        Debug.LogFormat("price changed to " + v);
        if (string.IsNullOrEmpty(v))
        {
            v = "1";
        }
        var n = Convert.ToSingle(v);
        SetSinglePrice(n);
    }

    /// <summary>
    /// Does nothing until a row is selected, then clamps to the range 1..Amount: 0 becomes 1, 50
    /// with 20 owned becomes 20.
    /// </summary>
    void SetTotalAmount(int v)
    {
        if (_selectedItem == null)
        {
            return;
        }
        if (v <= 0)
        {
            v = 1;
        }
        if (v >= _selectedItem.Amount)
        {
            v = _selectedItem.Amount;
        }
        TotalAmount = v.ToString();
        Debug.LogFormat("this.TotalAmount is {0},{1},{2}", v, _selectedItem.Amount, TotalAmount);
        UpdateTotalPrice();
    }

    /// <summary>
    /// Unlike the quantity the price has only a lower bound: anything at or below 0 becomes 1, and
    /// UpdateTotalPrice then trims the stored text.
    /// </summary>
    void SetSinglePrice(float v)
    {
        if (v <= 0)
        {
            v = 1;
        }
        SinglePrice = v.ToString();
        UpdateTotalPrice();
    }

    /// <summary>
    /// Truncates rather than rounds the unit price to two decimals: 12.345 × 100 = 1234.5, cast to
    /// 1234, / 100 = 12.34. The text is replaced only when the trimmed form differs, so "12.3"
    /// stays as typed. TotalPrice is quantity × trimmed price, e.g. 3 × 12.34 ≈ 37.02. Parsing and
    /// formatting both use the current culture.
    /// </summary>
    void UpdateTotalPrice()
    {
        var amount = Convert.ToInt32(TotalAmount);
        var price = ((int)((decimal)Convert.ToSingle(SinglePrice) * 100)) / 100f;
        if (SinglePrice != price.ToString(CultureInfo.CurrentCulture))
        {
            SinglePrice = price.ToString(CultureInfo.CurrentCulture);
        }
        Debug.LogFormat("amount={0},price={1}", amount, price);
        TotalPrice = amount * price;
    }

    private ICommand _sellCommand;
    public ICommand SellCommand { get => _sellCommand; set => SetProperty(ref _sellCommand, value); }
    private ICommand _addAmountCommand;
    public ICommand AddAmountCommand { get => _addAmountCommand; set => SetProperty(ref _addAmountCommand, value); }
    private ICommand _reduceAmountCommand;
    public ICommand ReduceAmountCommand { get => _reduceAmountCommand; set => SetProperty(ref _reduceAmountCommand, value); }
    private ICommand _addPriceCommand;
    public ICommand AddPriceCommand { get => _addPriceCommand; set => SetProperty(ref _addPriceCommand, value); }
    private ICommand _reducePriceCommand;
    public ICommand ReducePriceCommand { get => _reducePriceCommand; set => SetProperty(ref _reducePriceCommand, value); }
    /// <summary>
    /// Quantity and unit price are kept as text for input binding; the code here stores only the
    /// literal "1" or values formatted by SetTotalAmount and SetSinglePrice.
    /// </summary>
    private string _totalAmount;
    public string TotalAmount { get => _totalAmount; set => SetProperty(ref _totalAmount, value); }

    private string _singlePrice;
    public string SinglePrice { get => _singlePrice; set => SetProperty(ref _singlePrice, value); }
    private float _totalPrice;
    public float TotalPrice { get => _totalPrice; set => SetProperty(ref _totalPrice, value); }

    /// <summary>
    /// Copied from the chosen row in OnClickItem and not changed by the quantity or price controls.
    /// </summary>
    private int _selectedAmount;
    public int SelectedAmount { get => _selectedAmount; set => SetProperty(ref _selectedAmount, value); }
    private int _selectedPrice;
    public int SelectedPrice { get => _selectedPrice; set => SetProperty(ref _selectedPrice, value); }
    private string _selectedName;
    public string SelectedName { get => _selectedName; set => SetProperty(ref _selectedName, value); }
    private string _selectedDesc;
    public string SelectedDesc { get => _selectedDesc; set => SetProperty(ref _selectedDesc, value); }
    private string _selectedSprite;
    public string SelectedSprite { get => _selectedSprite; set => SetProperty(ref _selectedSprite, value); }

    /// <summary>
    /// Opens the singleton's view; the item list itself is requested from OnShowStart.
    /// </summary>
    public static void Show(string good_sn)
    {
        Instance.View.Show(false);
    }

    /// <summary>
    /// Requested on every opening, so the list reflects the server state at that moment; the reply
    /// arrives through the listener added in OnEnable.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.集市_获取未上架物品);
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
