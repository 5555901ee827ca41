/*
 * Drives the market browsing view, where the player picks a category, optionally a subcategory,
 * then an item, sets a quantity and buys. OnStart builds the category buttons from meta items
 * marked MarketSupport. Clicking a category either lists its subcategories or, when it has none,
 * requests the catalog at once; a subcategory click requests the catalog for both names. The
 * MarketCatalog sub-event refills the item list, and clicking an item fills the detail fields and
 * starts the quantity at one. Buy sends the selected id and quantity, and the MarketBuy sub-event
 * reports the remaining amount, either removing a sold-out item or refreshing its detail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_商品列表 : BaseViewModel<视图_商品列表>
{
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<CategoryViewModel> CategoryList { get; set; } = new ObservableList<CategoryViewModel>();
    public ObservableList<SubCategoryViewModel> SubCategoryList { get; set; } = new ObservableList<SubCategoryViewModel>();

    /// <summary>
    /// Set by OnClickCategory. Subcategories exist only after a category click, and
    /// OnClickSubCategory reads this field's Category.
    /// </summary>
    private CategoryViewModel _selectedCategory;
    private SubCategoryViewModel _selectedSubCategory;
    /// <summary>
    /// The item whose detail is shown. While it is null, SetTotalAmount does nothing and OnClickBuy
    /// sends nothing.
    /// </summary>
    private ItemViewModel _selectedItem;

    private bool _showSubCategory;

    public bool ShowSubCategory
    {
        get => _showSubCategory;
        set => SetProperty(ref _showSubCategory, value);
    }

    private bool _showItem;
    public bool ShowItem
    {
        get => _showItem;
        set => SetProperty(ref _showItem, value);
    }
    private bool _showItemDetail;
    public bool ShowItemDetail
    {
        get => _showItemDetail;
        set => SetProperty(ref _showItemDetail, value);
    }

    private ICommand _buyCommand;

    private ICommand _addCommand;
        
    private ICommand _reduceCommand;


    /// <summary>
    /// The quantity is held as text; SetTotalAmount writes it as the decimal string of the clamped
    /// quantity.
    /// </summary>
    private string _totalAmount;
        
    private int _totalPrice;

    /// <summary>
    /// Stock of the selected item, copied in OnClickItem; it is the upper bound SetTotalAmount
    /// clamps the quantity to.
    /// </summary>
    private int _selectedAmount;
    private int _selectedPrice;
    private string _selectedName;
    private string _selectedDesc;
    private string _selectedSprite;
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.MarketCatalog, 交易_商品列表);
        NetworkFactory.AddSubEventListener(SubEventCode.MarketBuy, 交易_购买物品);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.MarketCatalog, 交易_商品列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.MarketBuy, 交易_购买物品);
    }

    private void 交易_购买物品(EventData response)
    {
        // Parameter 1 is the listing id. Parameter 2 is the new amount, which replaces the item's
        // Amount.
        GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id);
        GameUtils.TryReadDic(response.Parameters, 2, out int amount);

        ItemViewModel itemViewModel = ViewModelList.FirstOrDefault(p => p.Id == id);
        // A reply for an id that is not in the current list is ignored.
        if (itemViewModel != null)
        {
            // When zero remains, the listing is removed and the detail panel hidden. Otherwise the
            // new stock is stored and OnClickItem re-selects the item, which refreshes
            // SelectedAmount and resets the quantity to 1.
            if (amount == 0)
            {
                ViewModelList.Remove(itemViewModel);
                ShowItemDetail = false;
            }
            else
            {
                itemViewModel.Amount = amount;
                OnClickItem(itemViewModel);
            }
        }
    }

    private void 交易_商品列表(EventData response)
    {
        Debug.LogFormat("交易_商品列表");
        // The list is cleared before reading, so each reply replaces the whole catalog.
        ViewModelList.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out IList itemDataList);
        // Each entry is a byte-keyed dictionary: key 1 is the id, 2 the item type, 3 the amount
        // and 4 the unit price.
        foreach (Dictionary<byte, object> dic in itemDataList)
        {
            GameUtils.TryReadDic(dic, 1, out ObjectId key);
            GameUtils.TryReadDic(dic, 2, out short propTypeId);
            GameUtils.TryReadDic(dic, 3, out int amount);
            GameUtils.TryReadDic(dic, 4, out int price);
            AddItem(key, propTypeId, amount, price);
        }
    }

    private void AddItem(ObjectId id,short propTypeId,int amount,int singlePrice)
    {
        // The item type id is matched against meta by linear search; an unknown type adds nothing
        // to the list.
        PropObject meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta != null)
        {
            ItemViewModel vm = new ItemViewModel(id,meta,amount, singlePrice);
            // The lambda captures this item's view model, so the click selects the item that was
            // pressed.
            vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
            ViewModelList.Add(vm);
        }
    }

    /// <summary>
    /// Only one item is selected at a time: all flags are cleared before the clicked one is set.
    /// The detail fields copy the item's stock, price and meta text. SetTotalAmount(1) then starts
    /// the quantity at 1 and the total at one unit price.
    /// </summary>
    private void OnClickItem(ItemViewModel vm)
    {
        foreach (ItemViewModel item in ViewModelList)
        {
            item.Selected = false;
        }

        vm.Selected = true;
        _selectedItem = vm;
        ShowItemDetail = true;
        // Must be set before SetTotalAmount runs, because the clamp reads _selectedAmount.
        SelectedAmount = vm.Amount;
        SelectedDesc = vm.Meta.Desc;
        SelectedName = vm.Meta.Name;
        SelectedPrice = vm.Price;
        SelectedSprite = vm.Meta.Icon;
        SetTotalAmount(1);
    }

    protected override void OnStart()
    {
        // Categories come only from meta items with MarketSupport, with duplicates removed in
        // AddCategory. The subcategory and item panels start hidden until a category is clicked.
        CategoryList.Clear();
        //显示支持市场的物品
        foreach (PropObject meta in MetaTable<PropObject>.ItemList.Where(p=>p.MarketSupport))
        {
            AddCategory(meta.Category1);
        }

        ShowItem = false;
        ShowSubCategory = false;
        BuyCommand = new DelegateCommand(OnClickBuy);
        AddCommand = new DelegateCommand(OnAddAmount);
        ReduceCommand = new DelegateCommand(OnReduceAmount);
        PlayerNameValidate = (x, y, z) => { return ValidateName(x, y, z); };
    }

    /// <summary>
    /// Has the shape of Unity's InputField.OnValidateInput: a '$' is turned into '\0', which that
    /// API treats as rejecting the typed character. Every other character passes unchanged.
    /// </summary>
    public char ValidateName(string x, int y, char addedChar)
    {
        Debug.LogFormat("ValidateName x={0},y={1},char={2}",x,y,addedChar);
        if (addedChar == '$') return '\0';
        
        return addedChar;
    }

    
    
    /// <summary>
    /// Empty text counts as 1 before the step. A result below 1 is raised again by SetTotalAmount,
    /// so reducing from 1 stays at 1. Unlike OnAmountValueChanged, the text is parsed with
    /// Convert.ToInt32 and has no fallback.
    /// </summary>
    private void OnReduceAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount)) TotalAmount = "1";
        int newAmount = Convert.ToInt32(TotalAmount);
        newAmount--;
        SetTotalAmount(newAmount);
    }
    /// <summary>
    /// Adding past the stock is clamped: with stock 5 and quantity 5, the step gives 6 and
    /// SetTotalAmount brings it back to 5.
    /// </summary>
    private void OnAddAmount()
    {
        if (string.IsNullOrEmpty(TotalAmount)) TotalAmount = "1";
        int newAmount = Convert.ToInt32(TotalAmount);
        newAmount++;
        SetTotalAmount(newAmount);
    }

    /// <summary>
    /// Empty or unparsable text becomes 1, and SetTotalAmount raises zero or negative values to 1.
    /// For example, "-3" parses to -3 and ends as 1.
    /// </summary>
    public void OnAmountValueChanged(string v)
    {
        Debug.LogFormat("value changed to "+v);
        if (string.IsNullOrEmpty(v)) v = "1";
        if (!int.TryParse(v, out int newAmount)) newAmount = 1;
        SetTotalAmount(newAmount);
    }

    /// <summary>
    /// Clamps the quantity into 1..stock and derives the total price from it. Example with stock 5
    /// and unit price 20: v = 7 becomes 5 and TotalPrice 100; v = 0 becomes 1 and TotalPrice 20.
    /// </summary>
    private void SetTotalAmount(int v)
    {
        if (_selectedItem == null) return;
            
        if (v <= 0) v = 1;
        Debug.LogFormat("--- {0},{1}", v, _selectedAmount);
        // The bound is checked against the item's Amount but replaced with _selectedAmount.
        // OnClickItem sets both to the same value, and 交易_购买物品 calls OnClickItem after changing
        // Amount.
        if (v >= _selectedItem.Amount) v = _selectedAmount;

        TotalPrice = v * SelectedPrice;
        TotalAmount = v.ToString();
    }

    /// <summary>
    /// Sends the listing id and the quantity text as an integer; the remaining stock comes back
    /// through the MarketBuy sub-event.
    /// </summary>
    private void OnClickBuy()
    {
        Debug.LogFormat("will buy {0},{1},{2}",SelectedName,TotalAmount,TotalPrice);
        if (_selectedItem != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.MarketBuy, _selectedItem.Id, Convert.ToInt32(TotalAmount));
        }
    }

    /// <summary>
    /// Null or empty names and names already present are skipped, so each Category1 appears once,
    /// in the order meta first lists it.
    /// </summary>
    private void AddCategory(string cName)
    {
        if (String.IsNullOrEmpty(cName)) return;
        CategoryViewModel cfv = CategoryList.FirstOrDefault(p => p.Category == cName);
        if (cfv != null) return;
        CategoryViewModel vm = new CategoryViewModel(cName);
        CategoryList.Add(vm);
        vm.ClickCommand = new DelegateCommand(() => { OnClickCategory(vm); });
    }

    /// <summary>
    /// Duplicates are detected by name only, so the first item seen with a given Category2 supplies
    /// the icon. A later item with the same Category2 but another icon adds nothing.
    /// </summary>
    private void AddSubCategory(string cName,string icon)
    {
        if (String.IsNullOrEmpty(cName)) return;
        SubCategoryViewModel cfv = SubCategoryList.FirstOrDefault(p => p.Category == cName);
        if (cfv != null) return;
        SubCategoryViewModel vm = new SubCategoryViewModel(cName,icon);
        SubCategoryList.Add(vm);
        vm.ClickCommand = new DelegateCommand(() => { OnClickSubCategory(vm); });
    }

    /// <summary>
    /// Marks only this category as selected, then rebuilds the subcategories from every meta item
    /// whose Category1 matches.
    /// </summary>
    private void OnClickCategory(CategoryViewModel cvm)
    {
        foreach (CategoryViewModel item in CategoryList)
        {
            item.Selected = false;
        }

        cvm.Selected = true;
        _selectedCategory = cvm;
        SubCategoryList.Clear();
        List<PropObject> filtedMeta = MetaTable<PropObject>.ItemList.Where(p => p.Category1 == cvm.Category).ToList();
        foreach (PropObject meta in filtedMeta)
        {
            if (!string.IsNullOrEmpty(meta.Category2))
                AddSubCategory(meta.Category2,meta.Icon);
        }
        // With subcategories, the player picks one first. With none, the catalog is requested for
        // the category alone and the item list is shown at once.
        if (SubCategoryList.Count > 0)
        {
            ShowSubCategory = true;
            ShowItem = false;
            ShowItemDetail = false;
        }
        else
        {
            // The item list is not cleared here; the MarketCatalog reply clears it when it
            // arrives.
            NetworkFactory.SendOperationEvent(OperationEventCode.MarketCatalog, _selectedCategory.Category);
            ShowSubCategory = false;
            ShowItem = true;
            ShowItemDetail = false;
        }
    }

    private void OnClickSubCategory(SubCategoryViewModel svm)
    {
        Debug.LogFormat("你点击了 "+svm.Category);
        foreach (SubCategoryViewModel item in SubCategoryList)
        {
            item.Selected = false;
        }

        svm.Selected = true;
        _selectedSubCategory = svm;
        ShowSubCategory = false;
        ShowItem = true;
        ShowItemDetail = false;
        // The list is cleared before the request, so the previous choice's items are gone while
        // the reply is pending.
        ViewModelList.Clear();
        NetworkFactory.SendOperationEvent(OperationEventCode.MarketCatalog, _selectedCategory.Category, _selectedSubCategory.Category);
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
        public ObjectId Id;
        public PropObject Meta;
        private string _name;
        private string _desc;
        private int _amount;
        private int _price;
        private string _displayPrice;
        private Color _displayPriceColor;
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

        public string DisplayPrice
        {
            get => _displayPrice;
            set => SetProperty(ref _displayPrice, value);
        }

        public Color DisplayPriceColor
        {
            get => _displayPriceColor;
            set => SetProperty(ref _displayPriceColor, value);
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }

        /// <summary>
        /// Meta must be non-null, because its name and icon are read; AddItem constructs only after
        /// finding meta. The price text and colour come from GameUtils.FormatMoney.
        /// </summary>
        public ItemViewModel(ObjectId id, PropObject meta, int amount, int price)
        {
            Id = id;
            Meta = meta;
            Amount = amount;
            Name = meta.DisplayName;
            Sprite = meta.Icon;
            Price = price;
            GameUtils.FormatMoney(Price, out string displayPrice, out Color color);
            DisplayPrice = displayPrice;
            DisplayPriceColor = color;
        }
    }

    //在所有物品列表上面，把物品大类分类，生成多个Toggle按钮，再依次选择，再显示列表
    public class CategoryViewModel : BindableObject
    {
        //这是大类 一级品类
        private string _category;

        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public CategoryViewModel(string cName)
        {
            Category = cName;
        }
    }

    public class SubCategoryViewModel : BindableObject
    {
        private string _category;

        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }


        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }


        public SubCategoryViewModel(string cName,string icon)
        {
            Category = cName;
            Sprite = icon;
        }

    }

    public ICommand BuyCommand
    {
        get => _buyCommand;
        set => SetProperty(ref _buyCommand, value);
    }

    public ICommand AddCommand
    {
        get => _addCommand;
        set => SetProperty(ref _addCommand, value);
    }

    public ICommand ReduceCommand
    {
        get => _reduceCommand;
        set => SetProperty(ref _reduceCommand, value);
    }
        
    public string TotalAmount
    {
        get => _totalAmount;
        set => SetProperty(ref _totalAmount, value);
    }

    public int TotalPrice
    {
        get => _totalPrice;
        set => SetProperty(ref _totalPrice, value);
    }

    public int SelectedAmount
    {
        get => _selectedAmount;
        set=> SetProperty(ref _selectedAmount, value);
    }

    public int SelectedPrice
    {
        get => _selectedPrice;
        set=> SetProperty(ref _selectedPrice, value);
    }

    public string SelectedName
    {
        get=>_selectedName;
        set=> SetProperty(ref _selectedName, value);
    }

    public string SelectedDesc
    {
        get=>_selectedDesc;
        set=> SetProperty(ref _selectedDesc, value);
    }

    public string SelectedSprite
    {
        get=>_selectedSprite;
        set=> SetProperty(ref _selectedSprite, value);
    }

    /// <summary>
    /// Validation delegate exposed for binding; OnStart sets it to forward to ValidateName.
    /// </summary>
    private Func<string, int, char, char> playerNameValidate;

    public Func<string, int, char, char> PlayerNameValidate
    {
        get => playerNameValidate;
        set => SetProperty(ref playerNameValidate, value);
    }
}
