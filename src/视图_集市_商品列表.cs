/*
 * Drives a market browsing screen: categories come from the local PropObject meta table, goods
 * come from the server, and a detail panel prices a chosen quantity for purchase. OnStart fills
 * the top-level categories and creates the commands. Clicking a category either lists its
 * sub-categories or asks the server for goods, and clicking a sub-category always asks the server.
 * Server replies arrive through the listeners registered in OnEnable, which rebuild ViewModelList
 * or adjust one listing after a purchase. The add, reduce and text-change handlers all end in
 * SetTotalAmount, which does nothing until an item has been clicked.
 */
using UnityEngine;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Meta.Model;
using ExitGames.Client.Photon;
using System.Linq;
using System;
using Hope.Common.Meta;
using Hope.Common.Code;
using Hope.Common.Protocol;

public class 视图_集市_商品列表 : BaseViewModel<视图_集市_商品列表> {

    /// <summary>
    /// Goods currently shown, rebuilt from server replies; each entry's Sn is the key that purchase
    /// replies use to find it again.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<CategoryViewModel> CategoryList { get; set; } = new ObservableList<CategoryViewModel>();
    public ObservableList<SubCategoryViewModel> SubCategoryList { get; set; } = new ObservableList<SubCategoryViewModel>();

    /// <summary>
    /// Last clicked category; the sub-category click and ClickCategory read it, so a category must
    /// be clicked before either runs.
    /// </summary>
    private CategoryViewModel _selectedCategory;
    private SubCategoryViewModel _selectedSubCategory;
    /// <summary>
    /// Null until an item is clicked; SetTotalAmount returns early while it is null, so quantity
    /// controls have no effect before then.
    /// </summary>
    private ItemViewModel _selectedItem;

    /// <summary>
    /// The three Show flags are always set together as one of three states: sub-category panel,
    /// goods panel, or goods panel plus detail.
    /// </summary>
    private bool _showSubCategory;
    public bool ShowSubCategory {
        get { return _showSubCategory; }
        set { SetProperty(ref _showSubCategory, value); }
    }

    private bool _showItem;
    public bool ShowItem {
        get { return _showItem; }
        set { SetProperty(ref _showItem, value); }
    }

    private bool _showItemDetail;
    public bool ShowItemDetail {
        get { return _showItemDetail; }
        set { SetProperty(ref _showItemDetail, value); }
    }
    #region on network subscribe and unsubscribe
  
    /// <summary>
    /// 这个要有，因为这个是要挂到 关于 摊位的到 【 关于摊位 的canvas 】上。
    /// 如果不加挂到这个 canvas 上， 就不会触发 OnEnable。
    /// 进而不会订阅相关事件。
    /// </summary>
    private void OnEnable() {
        // Each handler added here is removed in OnDisable with the same delegate, so replies are
        // handled only while this component is enabled.
        NetworkFactory.AddSubEventListener(SubEventCode.交易_商品列表, On集市_商品列表);
        NetworkFactory.AddSubEventListener(SubEventCode.交易_购买物品, 交易_购买物品);
    }

    private void OnDisable() {
        NetworkFactory.RemoveSubEventListener(SubEventCode.交易_商品列表, On集市_商品列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.交易_购买物品, 交易_购买物品);
    }
    #endregion

    /// <summary>
    /// Server reply after a purchase: key 1 is the listing Sn and key 2 the amount left. Listings
    /// not on screen are ignored.
    /// </summary>
    void 交易_购买物品(EventData response) {
        string sn;
        GameUtils.TryReadDic(response.Parameters, 1, out sn);
        int amount;
        GameUtils.TryReadDic(response.Parameters, 2, out amount);

        var item = ViewModelList.FirstOrDefault(p => p.Sn == sn);
        if (item != null) {
            if (amount == 0) {
                // 手上没有了，直接从列表中删除掉
                ViewModelList.Remove(item);
                // The removed entry may be the one in the detail panel, so the panel is hidden
                // rather than left showing stale data.
                ShowItemDetail = false;
            } else {
                // 改变数量
                item.Amount = amount;
                // Re-running the click refreshes the detail panel with the new stock and resets
                // the chosen quantity to 1. For example, buying 3 of 5 leaves 2, and the panel
                // shows 2 with quantity 1.
                OnClickItem(item);
            }
        }
    }


    /// <summary>
    /// 交易, 商品列表
    /// </summary>
    /// <param name="response"></param>
    void On集市_商品列表(EventData response) {
        Debug.LogFormat("交易_商品列表");
        // Each reply replaces the whole list rather than merging with it.
        ViewModelList.Clear();

        IList list;
        GameUtils.TryReadDic(response.Parameters, 1, out list);
        // Every entry is expected to be a byte-keyed dictionary. Keys 1 to 4 give Sn, prop id,
        // amount and unit price, and only those four reach AddItem.
        foreach (Dictionary<byte, object> dic in list) {
            string sn;
            GameUtils.TryReadDic(dic, 1, out sn);
            short propId;
            GameUtils.TryReadDic(dic, 2, out propId);
            int amount;
            GameUtils.TryReadDic(dic, 3, out amount);
            float price;
            GameUtils.TryReadDic(dic, 4, out price);
            byte count;
            GameUtils.TryReadDic(dic, 5, out count);
            BazaarStatusTypeCode status;
            GameUtils.TryReadDic(dic, 6, out status);

            AddItem(sn, propId, amount, price);
        }
    }



    void AddItem(string sn, short propTypeId, int amount, float singlePrice) {
        // Listings whose prop id has no matching meta row are silently dropped, because the view
        // needs the meta name, icon and description.
        PropObject meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta != null) {
            var o = new ItemViewModel(sn, meta, amount, singlePrice);
            // The lambda captures this exact view model, so each row's command selects itself.
            o.ClickCommand = new DelegateCommand(() => { OnClickItem(o); });
            ViewModelList.Add(o);
        }
    }

    /// <summary>
    /// Single selection: all rows are cleared first, then the clicked row is marked and its data
    /// copied into the Selected* detail properties.
    /// </summary>
    void OnClickItem(ItemViewModel vm) {
        foreach (ItemViewModel p in ViewModelList) {
            p.Selected = false;
        }

        vm.Selected = true;
        _selectedItem = vm;
        ShowItemDetail = true;
        SelectedAmount = vm.Amount;
        SelectedDesc = vm.Meta.Desc;
        SelectedName = vm.Meta.Name;
        SelectedPrice = vm.Price;
        SelectedSprite = vm.Meta.Icon;

        // 设置 选中 的数量 默认为 1
        SetTotalAmount(1);
    }

    protected override void OnStart() {
        CategoryList.Clear();
        // Only meta rows with MarketSupport contribute categories; AddCategory drops empty and
        // repeated names, so each Category1 appears once in meta order.
        foreach (PropObject p in MetaTable<PropObject>.ItemList.Where(p => p.MarketSupport)) {
            AddCategory(p.Category1);
        }

        ShowItem = false;
        ShowSubCategory = false;

        // The commands and the validator exist only after OnStart, so bindings read null before it
        // runs.
        BuyCommand = new DelegateCommand(OnClickBuy);
        AddCommand = new DelegateCommand(OnAddAmount);
        ReduceCommand = new DelegateCommand(OnReduceAmount);

        PlayerNameValidate = (x, y, z) => ValidateName(x, y, z);
    }

    /// <summary>
    /// 昵称中，只有 "$" 是不能输入的
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="addedChar"></param>
    /// <returns></returns>
    public char ValidateName(string x, int y, char addedChar) {
        Debug.LogFormat("ValidateName x={0},y={1},char={2}", x, y, addedChar);
        // Returning '\0' rejects the typed '$'; any other character is passed back unchanged.
        if (addedChar == '$') {
            return '\0';
        }
        return addedChar;
    }

    void OnReduceAmount() {
        // Empty text counts as 1 before decrementing, so the result is 0, which SetTotalAmount
        // raises back to 1. Non-numeric text makes Convert.ToInt32 throw.
        if (string.IsNullOrEmpty(TotalAmount)) {
            TotalAmount = 1 + "";
        }

        int count = Convert.ToInt32(TotalAmount);
        count--;
        SetTotalAmount(count);
    }
    void OnAddAmount() {
        if (string.IsNullOrEmpty(TotalAmount)) {
            TotalAmount = 1 + "";
        }
        int count = Convert.ToInt32(TotalAmount);
        count++;
        SetTotalAmount(count);
    }

    /// <summary>
    /// Entry point for typed quantity text. Empty text becomes 1, and the result is clamped by
    /// SetTotalAmount like the buttons.
    /// </summary>
    public void OnAmountValueChanged(string v) {
        Debug.LogFormat("value changed to " + v);
        if (string.IsNullOrEmpty(v)) {
            v = 1 + "";
        }
        int count = Convert.ToInt32(v);
        SetTotalAmount(count);
    }

    /// <summary>
    /// Clamps the quantity to the range 1 to the selected stock, then recomputes the price. With
    /// stock 5 and unit price 2.5, an input of 0 gives quantity 1 and total 2.5, and an input of 9
    /// gives quantity 5 and total 12.5.
    /// </summary>
    void SetTotalAmount(int v) {
        if (_selectedItem == null) {
            return;
        }

        if (v <= 0) {
            v = 1;
        }

        Debug.LogFormat("--- {0},{1}", v, _selectedAmount);

        // Reaching or passing the listing's Amount snaps to SelectedAmount, the stock copied when
        // the item was clicked.
        if (v >= _selectedItem.Amount) {
            v = _selectedAmount;
        }
        TotalPrice = v * SelectedPrice;
        TotalAmount = v + "";
    }

    /// <summary>
    /// Sends the listing Sn and the parsed quantity only. Nothing changes locally; the list updates
    /// when the server's 交易_购买物品 event arrives.
    /// </summary>
    void OnClickBuy() {
        Debug.LogFormat("will buy {0},{1},{2}", SelectedName, TotalAmount, TotalPrice);

        if (_selectedItem != null) {
            NetworkFactory.SendOperationEvent(OperationEventCode.交易_购买物品,
                _selectedItem.Sn, Convert.ToInt32(TotalAmount));
        }
    }

    void AddCategory(string cName) {
        if (string.IsNullOrEmpty(cName)) {
            return;
        }
        // Categories are deduplicated by name, so clicking and rebuilding never shows the same
        // category twice.
        if (CategoryList.FirstOrDefault(p => p.Category == cName) != null) {
            return;
        }

        var o = new CategoryViewModel(cName);
        CategoryList.Add(o);
        o.ClickCommand = new DelegateCommand(() => { OnClickCategory(o); });
    }

    void AddSubCategory(string cName, string icon) {
        if (string.IsNullOrEmpty(cName)) {
            return;
        }
        // When several meta rows share a Category2, the icon comes from the first one seen.
        if (SubCategoryList.FirstOrDefault(p => p.Category == cName) != null) {
            return;
        }

        var o = new SubCategoryViewModel(cName, icon);
        SubCategoryList.Add(o);
        o.ClickCommand = new DelegateCommand(() => { OnClickSubCategory(o); });
    }

    /// <summary>
    /// Replays the last category selection through the shared Instance, rebuilding sub-categories
    /// or re-requesting goods.
    /// </summary>
    public static void ClickCategory() {
        Instance.OnClickCategory(Instance._selectedCategory);
    }
    void OnClickCategory(CategoryViewModel cvm) {
        foreach (CategoryViewModel vm in CategoryList) {
            vm.Selected = false;
        }

        cvm.Selected = true;
        _selectedCategory = cvm;

        SubCategoryList.Clear();
        // Sub-categories are rebuilt from every meta row with this Category1, and MarketSupport is
        // not checked here.
        foreach (PropObject p in MetaTable<PropObject>.ItemList.Where(p => p.Category1 == cvm.Category).ToList()) {
            if (!string.IsNullOrEmpty(p.Category2)) {
                AddSubCategory(p.Category2, p.Icon);
            }
        }

        // A category with sub-categories waits for a sub-category click. Only a category without
        // them requests goods directly, by category name alone.
        if (SubCategoryList.Count > 0) {
            ShowSubCategory = true;
            ShowItem = false;
            ShowItemDetail = false;
        } else {
            NetworkFactory.SendOperationEvent(OperationEventCode.交易_商品列表, _selectedCategory.Category);
            ShowSubCategory = false;
            ShowItem = true;
            ShowItemDetail = false;
        }
    }

    void OnClickSubCategory(SubCategoryViewModel svm) {
        Debug.LogFormat("你点击了 " + svm.Category);
        foreach (SubCategoryViewModel vm in SubCategoryList) {
            vm.Selected = false;
        }

        svm.Selected = true;
        _selectedSubCategory = svm;

        ShowSubCategory = false;
        ShowItem = true;
        ShowItemDetail = false;

        // The list is cleared before the request, so the old goods vanish while the reply is
        // pending.
        ViewModelList.Clear();
        // Sends both names: the stored category and the sub-category just clicked.
        NetworkFactory.SendOperationEvent(OperationEventCode.交易_商品列表, _selectedCategory.Category,
            _selectedSubCategory.Category);
    }

    protected override void OnShowStart() {
    }

    protected override void OnShowFinished() {
    }

    protected override void OnHideStart() {
    }

    protected override void OnHideFinished() {
    }

    /// <summary>
    /// One server listing. Price is the unit price; Desc is never set here, so the detail panel
    /// reads Meta.Desc instead.
    /// </summary>
    public class ItemViewModel : BindableObject {
        public ItemViewModel(string sn, PropObject meta, int amount, float price) {
            this.Sn = sn;
            this.Meta = meta;
            this.Amount = amount;
            this.Name = meta.Name;
            Sprite = meta.Icon;
            Price = price;
        }
        public string Sn;
        public PropObject Meta;

#region 属性
        private string _name;
        public string Name {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _desc;
        public string Desc {
            get { return _desc; }
            set { SetProperty(ref _desc, value); }
        }

        private int _amount;
        public int Amount {
            get { return _amount; }
            set { SetProperty(ref _amount, value); }
        }

        private float _price;
        public float Price {
            get { return _price; }
            set { SetProperty(ref _price, value); }
        }

        private bool _selected;
        public bool Selected {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        private ICommand _clickCommand;
        public ICommand ClickCommand {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private string _sprite;
        public string Sprite {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }
        #endregion

    }

    /// <summary>
    /// A top-level category button, identified only by its name.
    /// </summary>
    public class CategoryViewModel : BindableObject {
        public CategoryViewModel(string cName) {
            this.Category = cName;
        }

#region 属性
        private string _category;
        public string Category {
            get { return _category; }
            set { SetProperty(ref _category, value); }
        }

        private ICommand _clickCommand;
        public ICommand ClickCommand {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private bool _selected;
        public bool Selected {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }
        #endregion
    }

    /// <summary>
    /// A second-level category button, carrying the icon of the first meta row that named it.
    /// </summary>
    public class SubCategoryViewModel : BindableObject {
        public SubCategoryViewModel(string cName, string icon) {
            this.Category = cName;
            Sprite = icon;
        }

#region 属性
        private string _category;
        public string Category {
            get { return _category; }
            set { SetProperty(ref _category, value); }
        }

        private ICommand _clickCommand;
        public ICommand ClickCommand {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private bool _selected;
        public bool Selected {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        private string _sprite;
        public string Sprite {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }
        #endregion
    }

    #region 右下角的 详情、购买 区域
    private ICommand _buyCommand;
    public ICommand BuyCommand {
        get { return _buyCommand; }
        set { SetProperty(ref _buyCommand, value); }
    }

    private ICommand _addCommand;
    public ICommand AddCommand {
        get { return _addCommand; }
        set { SetProperty(ref _addCommand, value); }
    }

    private ICommand _reduceCommand;
    public ICommand ReduceCommand {
        get { return _reduceCommand; }
        set { SetProperty(ref _reduceCommand, value); }
    }

    /// <summary>
    /// Kept as text, and every handler that changes it parses it back with Convert.ToInt32.
    /// </summary>
    private string _totalAmount;
    public string TotalAmount {
        get { return _totalAmount; }
        set { SetProperty(ref _totalAmount, value); }
    }

    private float _totalPrice;
    public float TotalPrice {
        get { return _totalPrice; }
        set { SetProperty(ref _totalPrice, value); }
    }

    /// <summary>
    /// Stock of the clicked listing at click time; SetTotalAmount uses it as the upper bound.
    /// </summary>
    private int _selectedAmount;
    public int SelectedAmount {
        get { return _selectedAmount; }
        set { SetProperty(ref _selectedAmount, value); }
    }

    private float _selectedPrice;
    public float SelectedPrice {
        get { return _selectedPrice; }
        set { SetProperty(ref _selectedPrice, value); }
    }

    private string _selectedName;
    public string SelectedName {
        get { return _selectedName; }
        set { SetProperty(ref _selectedName, value); }
    }

    private string _selectedDesc;
    public string SelectedDesc {
        get { return _selectedDesc; }
        set { SetProperty(ref _selectedDesc, value); }
    }

    private string _selectedSprite;
    public string SelectedSprite {
        get { return _selectedSprite; }
        set { SetProperty(ref _selectedSprite, value); }
    }

    /// <summary>
    /// Character validator of the form (text, index, added char) returning the char to accept,
    /// assigned in OnStart to ValidateName.
    /// </summary>
    private Func<string, int, char, char> playerNameValidate;
    public Func<string, int, char, char> PlayerNameValidate {
        get { return playerNameValidate; }
        set { SetProperty(ref playerNameValidate, value); }
    }
    #endregion

}
