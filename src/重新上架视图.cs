/*
 * Bindable view for putting a seller's goods back on the market or taking them off it. Opening the
 * view requests the items on sale, and OnListResponse rebuilds ViewModelList from the reply. A
 * click copies the chosen item into RightDetailViewModel and SellAmount. ReSellToMarket and
 * RetrieveFromMarket send the id held by RightDetailViewModel, so an item must be clicked before
 * they name it. A sell response hides the view.
 */
using Components.Responses;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Linq;
using UnityEngine;


public class 重新上架视图 : BindableMonoBehaviour
{

    /// <summary>
    /// Set in Awake, so it refers to the instance that woke most recently.
    /// </summary>
    public static 重新上架视图 Instance;

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    public DetailViewModel RightDetailViewModel { get; set; } = new DetailViewModel();

    /// <summary>
    /// Shown by 打开重新上架页面 and hidden by OnSellResponse.
    /// </summary>
    public UIView _View;
    private bool _showRightDetail;
    private int _sellAmount;
    /// <summary>
    /// OnClickItem does not change it, so it keeps its previous value when the selection changes.
    /// </summary>
    private int _sellPrice;

    public bool ShowRightDetail
    {
        get => _showRightDetail;
        set => SetProperty(ref _showRightDetail, value);
    }

    public int SellAmount
    {
        get => _sellAmount;
        set => SetProperty(ref _sellAmount, value);
    }

    public int SellPrice
    {
        get => _sellPrice;
        set => SetProperty(ref _sellPrice, value);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Name under which UI bindings find this object.
        BindingHelper.AddSource("ListSellerOnSaleItemsViewModel", this);
    }


#region 打开


    /// <summary>
    /// Shows the view and asks for the items on sale; the list is filled when OnListResponse is
    /// called.
    /// </summary>
    public void 打开重新上架页面()
    {
        // The request goes out before the view is shown, and the old list stays until the response
        // arrives.
        NetworkFactory.SendOperation(OperationCode.ListSellerOnSaleItemsResponse);
        _View.Show(false);
    }

#endregion

#region 对Vm列表

    /// <summary>
    /// Wires a row the same way OnListResponse does. The vm needs Meta set, because OnClickItem
    /// logs Meta.Id.
    /// </summary>
    protected void AddOne(ItemViewModel vm)
    {
        vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
        this.ViewModelList.Add(vm);
    }

#endregion

    /// <summary>
    /// Clears every row's flag so at most one row is marked, then copies the item into the detail
    /// panel. SellAmount starts at the item's full amount.
    /// </summary>
    protected void OnClickItem(ItemViewModel vm)
    {
        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }

        vm.Selected = true;
        RightDetailViewModel.Id = vm.Id;
        RightDetailViewModel.Name = vm.Name;
        RightDetailViewModel.Desc = vm.Desc;
        RightDetailViewModel.Sprite = vm.Sprite;
        this.ShowRightDetail = true;
        this.SellAmount = vm.Amount;
        Debug.LogFormat("you click at {0},{1}", vm.Meta.Id, vm.Meta.Name);
    }

    private void OnEnable()
    {
    }

    public void OnListResponse(ListSellerOnSaleItemsResponse response)
    {
        Debug.LogFormat("OnListResponse " + response.ItemList.Count);
        ViewModelList.Clear();
        foreach (var item in response.ItemList.ToList())
        {
            // Key 1 holds the ObjectId, key 2 the prop meta id and key 3 the amount. These are
            // unboxing casts, so the stored values must be exactly ObjectId, int and int.
            var id = (ObjectId) item[1];
            var propMetaId = (int) item[2];
            var amount = (int) item[3];

            var vm = new ItemViewModel(id);
            vm.Amount = amount;

            // A meta id with no PropObject row gives null here and the item is skipped, like
            // the other view, which skips such goods.
            var prop = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propMetaId);
            if (prop == null)
            {
                continue;
            }
            vm.Sprite = prop.Icon;
            vm.Meta = prop;
            vm.Name = prop.Name;
            vm.Desc = prop.Desc;

            // The lambda captures this iteration's vm, so each row selects its own item.
            vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
            this.ViewModelList.Add(vm);
        }
    }

    public void OnSellResponse(ReSellToMarketResponse response)
    {
        _View.Hide(true);
    }

    public void OnRetrieveResponse(RetrieveFromMarketResponse response)
    {
    }

    public virtual void ReSellToMarket()
    {
        // Sends the id last copied into RightDetailViewModel, together with the chosen amount and
        // price.
        NetworkFactory.SendOperation(OperationCode.ReSellToMarketResponse, RightDetailViewModel.Id, SellAmount, SellPrice);
    }

    public void RetrieveFromMarket()
    {
        NetworkFactory.SendOperation(OperationCode.RetrieveFromMarketResponse, RightDetailViewModel.Id);
    }

    /// <summary>
    /// Detail panel for the clicked item. Id is a plain field, so changing it raises no change
    /// notification.
    /// </summary>
    public class DetailViewModel : BindableObject
    {
        public ObjectId Id = ObjectId.Empty;
        private string _name;
        private string _desc;
        private ICommand _buyCommand;
        private string _sprite;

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

        public ICommand BuyCommand
        {
            get => _buyCommand;
            set => SetProperty(ref _buyCommand, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }
    }

    /// <summary>
    /// One row. The constructor sets only Id, and OnListResponse fills in the rest.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public ObjectId Id;
        public PropObject Meta;
        private string _name;
        private string _desc;
        private int _amount;
        private bool _selected;
        private ICommand _clickCommand;
        private string _sprite;

        public ItemViewModel(ObjectId id)
        {
            this.Id = id;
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
}
