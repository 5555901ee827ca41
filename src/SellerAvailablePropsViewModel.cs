using System.Linq;
using Components.Responses;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

/// <summary>
/// The seller's items that may still be put on sale, filled by the typed ListSellerAvailableItems
/// reply; the twin of 重新上架视图, which lists the items already on sale.
/// </summary>
public class SellerAvailablePropsViewModel : BindableMonoBehaviour
{
    public static SellerAvailablePropsViewModel Instance;

    public ObservableList<重新上架视图.ItemViewModel> ViewModelList { get; set; } = new ObservableList<重新上架视图.ItemViewModel>();
    public UIView _View;
    private ObjectId _pickedId = ObjectId.Empty;
    private int _sellAmount;
    private int _sellPrice;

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
        BindingHelper.AddSource("SellerAvailablePropsViewModel", this);
    }

    /// <summary>
    /// Shows the view and asks for the items that may be put on sale.
    /// </summary>
    public void 打开上架页面()
    {
        NetworkFactory.SendOperation(OperationCode.ListSellerAvailableItemsResponse);
        _View.Show(false);
    }

    /// <summary>
    /// Replaces the list; entry keys are 1 for ObjectId, 2 for prop meta id and 3 for amount, and
    /// goods whose meta id has no PropObject row are skipped.
    /// </summary>
    public void OnListResponse(ListSellerAvailableItemsResponse response)
    {
        ViewModelList.Clear();
        foreach (var item in response.ItemList)
        {
            var prop = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == (int) item[2]);
            if (prop == null) continue;
            var vm = new 重新上架视图.ItemViewModel((ObjectId) item[1])
            {
                Meta = prop, Name = prop.Name, Desc = prop.Desc, Sprite = prop.Icon, Amount = (int) item[3]
            };
            vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
            ViewModelList.Add(vm);
        }
    }

    /// <summary>
    /// As on 重新上架视图: only one item stays selected, and the sell amount is reset to its full stock.
    /// </summary>
    private void OnClickItem(重新上架视图.ItemViewModel vm)
    {
        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }

        vm.Selected = true;
        _pickedId = vm.Id;
        SellAmount = vm.Amount;
    }

    public void SellToMarket()
    {
        NetworkFactory.SendOperation(OperationCode.SellToMarketResponse, _pickedId, SellAmount, SellPrice);
    }
}
