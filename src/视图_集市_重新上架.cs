/*
 * View model for putting stall goods back on sale or taking them back. Showing it requests the
 * stall list. The reply, handled by On集市_列出摊位, rebuilds ViewModelList and selects the good named
 * by SelectedGoodSn, or else the first one. Selecting a good copies its data into the Selected*
 * properties and seeds the amount and unit price. Every edit goes through SetTotalAmount or
 * SetSinglePrice, which call UpdateTotalPrice to recompute TotalPrice. The sell and receive
 * commands send the selected good's serial number to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_集市_重新上架 : BaseViewModel<视图_集市_重新上架>
{
  /// <summary>
  /// Rebuilt from each stall-list reply and holds only goods whose meta id has a PropObject row.
  /// </summary>
  public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

  /// <summary>
  /// The good that the commands and the amount limit apply to; only OnClickItem sets it.
  /// </summary>
  private ItemViewModel _selectedItem;

  /// <summary>
  /// Serial number of the good to select once the list arrives; Show sets it.
  /// </summary>
  public string SelectedGoodSn;
  private ICommand _sellCommand;
  private ICommand _receiveCommand;
  private ICommand _addAmountCommand;
  private ICommand _reduceAmountCommand;
  private ICommand _addPriceCommand;
  private ICommand _reducePriceCommand;
  private string _totalAmount;
  private string _singlePrice;
  private float _totalPrice;
  private int _selectedAmount;
  private float _selectedPrice;
  private string _selectedName;
  private string _selectedDesc;
  private string _selectedSprite;

  /// <summary>
  /// The listener follows the component's enabled state, so a reply that arrives while the
  /// component is disabled is not handled.
  /// </summary>
  private void OnEnable()
  {
    NetworkFactory.AddSubEventListener(SubEventCode.集市_列出摊位, On集市_列出摊位);
  }


  private void OnDisable()
  {
    NetworkFactory.RemoveSubEventListener(SubEventCode.集市_列出摊位, On集市_列出摊位);
  }

  private void On集市_列出摊位(EventData response)
  {
    // Key 1 of the event parameters holds the list. Each good is a byte-keyed dictionary with its
    // serial number, meta id, amount and price under keys 1 to 4.
    GameUtils.TryReadDic(response.Parameters, 1, out IList list);

    // Cleared before filling, so each reply replaces the list instead of adding to it.
    ViewModelList.Clear();

    foreach (Dictionary<byte, object> item in list)
    {
      GameUtils.TryReadDic(item, 1, out string sn);
      GameUtils.TryReadDic(item, 2, out short metaId);
      GameUtils.TryReadDic(item, 3, out int amount);
      GameUtils.TryReadDic(item, 4, out float price);
      GameUtils.TryReadDic(item, 5, out byte kind);
      GameUtils.TryReadDic(item, 6, out BazaarStatusTypeCode status);

      AddItem(sn, metaId, amount, price);
    }

    // If the saved serial number is not in the new list, the first good is selected instead; an
    // empty list selects nothing.
    var vm = ViewModelList.FirstOrDefault(p => p.GoodSn == SelectedGoodSn) ??
             ViewModelList.FirstOrDefault();
    if (vm != null) OnClickItem(vm);
  }

  private void AddItem(string goodSn, short propTypeId, int amount, float price)
  {
    // A good whose meta id has no PropObject row is dropped and gets no view model.
    var propObject = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
    if (propObject != null)
    {
      var vm = new ItemViewModel(goodSn, propObject, amount, price);
      // The lambda captures this vm, so each row's click selects its own item.
      vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
      this.ViewModelList.Add(vm);
    }
  }


  /// <summary>
  /// Clears every row's flag first, so at most one row is marked. SetTotalAmount runs before
  /// SetSinglePrice, so TotalAmount already holds the new good's amount when UpdateTotalPrice
  /// multiplies.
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
    this.SetTotalAmount(vm.Amount);
    SetSinglePrice(vm.Price);
  }

  protected override void OnStart()
  {
    ViewModelList.Clear();

    SellCommand = new DelegateCommand(this.OnClickSell);
    ReceiveCommand = new DelegateCommand(this.OnClickReceive);
    AddAmountCommand = new DelegateCommand(this.OnAddAmount);
    ReduceAmountCommand = new DelegateCommand(this.OnReduceAmount);
    AddPriceCommand = new DelegateCommand(this.OnAddPrice);
    ReducePriceCommand = new DelegateCommand(this.OnReducePrice);
  }

  private void OnClickReceive()
  {
    if (_selectedItem != null)
    {
      Debug.LogFormat("取回 {0}", _selectedItem.GoodSn);
      NetworkFactory.SendOperationEvent(OperationEventCode.集市_取回摊位物品, _selectedItem.GoodSn);
    }
  }

  /// <summary>
  /// Steps the unit price down by one. SetSinglePrice lifts any result at or below zero to 1, so
  /// "1" becomes 0 and then 1, and "2.5" becomes 1.5.
  /// </summary>
  private void OnReducePrice()
  {
    // An empty price box counts as 1 before the step.
    if (string.IsNullOrEmpty(SinglePrice))
    {
      SinglePrice = "1";
    }

    float price = Convert.ToSingle(SinglePrice);
    price--;
    SetSinglePrice(price);
  }

  private void OnAddPrice()
  {
    if (string.IsNullOrEmpty(SinglePrice))
    {
      SinglePrice = "1";
    }

    float price = Convert.ToSingle(SinglePrice);
    price++;
    SetSinglePrice(price);
  }

  /// <summary>
  /// SetTotalAmount raises 0 back to 1, so stepping down never takes the amount below 1.
  /// </summary>
  private void OnReduceAmount()
  {
    if (string.IsNullOrEmpty(TotalAmount))
    {
      TotalAmount = "1";
    }

    int amount = Convert.ToInt32(TotalAmount);
    amount--;
    SetTotalAmount(amount);
  }

  /// <summary>
  /// Sends the serial number with TotalPrice, which is the unit price times the amount, not the
  /// unit price.
  /// </summary>
  private void OnClickSell()
  {
    if (_selectedItem != null)
    {
      Debug.LogFormat("resell price is " + TotalPrice);
      NetworkFactory.SendOperationEvent(OperationEventCode.集市_摆摊, _selectedItem.GoodSn, TotalPrice);
    }
  }

  /// <summary>
  /// SetTotalAmount caps the result at the selected good's Amount, so with an Amount of 5, "5"
  /// stays 5.
  /// </summary>
  private void OnAddAmount()
  {
    if (string.IsNullOrEmpty(TotalAmount))
    {
      TotalAmount = "1";
    }

    int amount = Convert.ToInt32(TotalAmount);
    amount++;
    SetTotalAmount(amount);
  }

  /// <summary>
  /// Takes typed amount text. Empty text counts as 1, and SetTotalAmount then clamps the value.
  /// </summary>
  public void OnAmountValueChanged(string v)
  {
    Debug.LogFormat("value changed to " + v);
    if (string.IsNullOrEmpty(v))
    {
      v = "1";
    }

    int amount = Convert.ToInt32(v);
    SetTotalAmount(amount);
  }

  public void OnPriceValueChanged(string v)
  {
    Debug.LogFormat("price changed to " + v);


    if (string.IsNullOrEmpty(v))
    {
      v = "1";
    }

    // Parsed with the current culture, the same culture UpdateTotalPrice writes the price back
    // with.
    float amount = Convert.ToSingle(v);
    SetSinglePrice(amount);
  }

  /// <summary>
  /// Does nothing while no good is selected. Clamps the value to the range 1 to the good's Amount:
  /// with an Amount of 5, 0 becomes 1 and 9 becomes 5. If Amount is 0, the result is 0, because the
  /// upper clamp runs last.
  /// </summary>
  private void SetTotalAmount(int v)
  {
    if (_selectedItem == null) return;

    if (v <= 0) v = 1;

    if (v >= _selectedItem.Amount) v = _selectedItem.Amount;

    TotalAmount = v.ToString();
    UpdateTotalPrice();
  }

  /// <summary>
  /// Unlike SetTotalAmount, this runs even with no good selected. A value at or below zero becomes
  /// 1, so -0.5 becomes 1.
  /// </summary>
  private void SetSinglePrice(float v)
  {
    if (v <= 0)
    {
      v = 1;
    }

    SinglePrice = v.ToString();
    UpdateTotalPrice();
  }

  /// <summary>
  /// Cuts the unit price to two decimals and multiplies it by the amount. For "3.456" and an amount
  /// of 4: 3.456 times 100 is 345.6, the int cast gives 345, dividing by 100 gives 3.45,
  /// SinglePrice is rewritten as "3.45", and TotalPrice becomes 13.8. Convert.ToInt32 turns a null
  /// TotalAmount into 0, which makes TotalPrice 0.
  /// </summary>
  private void UpdateTotalPrice()
  {
    int amount = Convert.ToInt32(TotalAmount);
    // The int cast truncates toward zero, so prices are cut, not rounded: 1.239 becomes 1.23, not
    // 1.24.
    float price = (int)((decimal)Convert.ToSingle(SinglePrice) * 100) / 100f;

    // Rewrites the text only when truncation changed it, as with "3.456" but not "3.45".
    if (SinglePrice != price.ToString(System.Globalization.CultureInfo.CurrentCulture))
    {
      SinglePrice = price.ToString(System.Globalization.CultureInfo.CurrentCulture);
    }

    Debug.LogFormat("amount={0},price={1}", amount, price);
    TotalPrice = amount * price;
  }

  /// <summary>
  /// Shows the view and records which good to select; the selection happens when the stall-list
  /// reply arrives.
  /// </summary>
  public static void Show(string good_sn)
  {
    Instance.View.Show(false);
    Instance.SelectedGoodSn = good_sn;
  }

  protected override void OnShowStart()
  {
    // The reply to this request comes back through the listener added in OnEnable.
    NetworkFactory.SendOperationEvent(OperationEventCode.集市_列出摊位);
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

  public ICommand SellCommand
  {
    get => _sellCommand;
    set => SetProperty(ref _sellCommand, value);
  }

  public ICommand ReceiveCommand
  {
    get => _receiveCommand;
    set => SetProperty(ref _receiveCommand, value);
  }

  public ICommand AddAmountCommand
  {
    get => _addAmountCommand;
    set => SetProperty(ref _addAmountCommand, value);
  }

  public ICommand ReduceAmountCommand
  {
    get => _reduceAmountCommand;
    set => SetProperty(ref _reduceAmountCommand, value);
  }

  public ICommand AddPriceCommand
  {
    get => _addPriceCommand;
    set => SetProperty(ref _addPriceCommand, value);
  }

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

  public float TotalPrice
  {
    get => _totalPrice;
    set => SetProperty(ref _totalPrice, value);
  }



  public int SelectedAmount
  {
    get => _selectedAmount;
    set => SetProperty(ref _selectedAmount, value);
  }

  public float SelectedPrice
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

  /// <summary>
  /// One stall good in the list. The constructor leaves Desc unset, and OnClickItem reads the
  /// description from Meta instead.
  /// </summary>
  public class ItemViewModel : BindableObject
  {
    /// <summary>
    /// Serial number that the sell and receive commands send to the server.
    /// </summary>
    public string GoodSn;
    public PropObject Meta;
    private string _name;
    private string _desc;
    private int _amount;
    private float _price;
    private bool _selected;
    private ICommand _clickCommand;
    private string _sprite;

    public ItemViewModel(string goodSn, PropObject meta, int amount, float price)
    {
      this.GoodSn = goodSn;
      this.Meta = meta;
      this.Amount = amount;
      this.Name = meta.Name;
      this.Sprite = meta.Icon;
      this.Price = price;
    }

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

    public float Price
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
  }

  /// <summary>
  /// Bindable label with a click command and a selection flag.
  /// </summary>
  public class CategoryViewModel : BindableObject
  {
    private string _category;
    private ICommand _clickCommand;
    private bool _selected;

    public CategoryViewModel(string cName)
    {
      Category = cName;
    }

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
  }

  /// <summary>
  /// Same shape as CategoryViewModel.
  /// </summary>
  public class SubCategoryViewModel : BindableObject
  {
    private string _category;
    private ICommand _clickCommand;
    private bool _selected;

    public SubCategoryViewModel(string cName)
    {
      Category = cName;
    }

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
  }
}
