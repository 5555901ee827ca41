/*
 * Backs a data-bound detail panel for one market listing. ShowById stores the id, sends a detail
 * request and shows the view. OnResponse later copies the id, price and amount from the reply, and
 * looks up the name, description and icon in the PropObject meta table. Buy sends the current Id,
 * and OnBuyResponse hides the view. Every setter goes through SetProperty so that bound UI can
 * update. The static Instance points to the component that awoke most recently.
 */
using System.Linq;
using Components.Responses;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class MarketItemDetailViewModel : BindableMonoBehaviour
{
    public static MarketItemDetailViewModel Instance;
    public UIView _View;

    public ObjectId Id
    {
        get => _id;
        set => SetProperty(ref _id, value);
    }

    private ObjectId _id = ObjectId.Empty;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    private string _name;


    public string Desc
    {
        get => _desc;
        set => SetProperty(ref _desc, value);
    }

    private string _desc;


    public string Sprite
    {
        get => _sprite;
        set => SetProperty(ref _sprite, value);
    }

    private string _sprite;

    public int SellAmount
    {
        get => _sellAmount;
        set => SetProperty(ref _sellAmount, value);
    }

    private int _sellAmount;

    public int SellPrice
    {
        get => _sellPrice;
        set => SetProperty(ref _sellPrice, value);
    }

    private int _sellPrice;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        BindingHelper.AddSource("MarketItemDetailViewModel", this);
    }

    void OnEnable()
    {
    }

    public void OnResponse(GetMarketItemDetailResponse response)
    {
        Id = response.Id;
        // Name, Desc and Sprite come from the meta entry whose Id equals PropMetaId. The next
        // lines expect that entry to exist, since FirstOrDefault yields null otherwise.
        var entity = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == response.PropMetaId);
        Name = entity.Name;
        Desc = entity.Desc;
        Sprite = entity.Icon;
        SellPrice = response.Price;
        SellAmount = response.Amount;
    }

    public void OnBuyResponse(BuyFromMarketResponse response)
    {
        _View.Hide(true);
    }

    public void Buy()
    {
        // Sends the Id held now, which is the one set by ShowById or by the latest OnResponse.
        NetworkFactory.SendOperation(OperationCode.BuyFromMarketResponse, Id);
    }

    /// <summary>
    /// Stores the id, asks the server for the listing and shows the view. The detail fields stay
    /// as they were until OnResponse fills them.
    /// </summary>
    public void ShowById(ObjectId id)
    {
        Id = id;
        NetworkFactory.SendOperation(OperationCode.GetMarketItemDetailResponse, id);
        _View.Show(true);
    }
}
