/*
 * Shows the player's market trade history as two lists, a seller list and a buyer list. Opening
 * the view sends a request, and the handler registered in OnEnable clears and refills both lists
 * from the reply.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class 视图_集市_交易记录 : BaseViewModel<视图_集市_交易记录>
{
    /// <summary>
    /// Display-only row; Price holds the line total, not the unit price.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private string _name;
        private int _amount;
        private int _price;
        private string _sprite;

        public string Name { get => _name; set { SetProperty(ref _name, value); } }
        public int Amount { get => _amount; set { SetProperty(ref _amount, value); } }
        public int Price { get => _price; set { SetProperty(ref _price, value); } }
        public string Sprite { get => _sprite; set { SetProperty(ref _sprite, value); } }
    }

    public ObservableList<ItemViewModel> SellerViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> BuyerViewModelList { get; set; } = new ObservableList<ItemViewModel>();


    /// <summary>
    /// Paired with OnDisable so replies are handled only while the view is enabled.
    /// </summary>
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.集市_交易记录, 交易_交易记录);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.集市_交易记录, 交易_交易记录);
    }

    /// <summary>
    /// Data fills SellerViewModelList and Data1 fills BuyerViewModelList; entries in both use keys
    /// 1 = prop type id, 2 = amount, 3 = unit price. Records whose type id has no PropObject are
    /// skipped.
    /// </summary>
    void 交易_交易记录(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Data, out IList data1);
        GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Data1, out IList data2);
        UnityEngine.Debug.LogFormat("交易_交易记录 {0},{1}", data1.Count,data2.Count);
        SellerViewModelList.Clear();
        foreach (Dictionary<byte, object> obj in data1)
        {
            GameUtils.TryReadDic(obj, (byte)1, out short propTypeId);
            GameUtils.TryReadDic(obj, (byte)2, out int amount);
            GameUtils.TryReadDic(obj, (byte)3, out int price);
            var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
            if (meta != null)
            {
                var item = new ItemViewModel();
                item.Sprite = meta.Icon;
                item.Amount = amount;
                // Stored as a line total: 5 units at 20 gives Price 100.
                item.Price = price*amount;
                item.Name = meta.Name;
                SellerViewModelList.Add(item);
            }
        }

        BuyerViewModelList.Clear();
        foreach (Dictionary<byte, object> obj in data2)
        {
            GameUtils.TryReadDic(obj, (byte)1, out short propTypeId);
            GameUtils.TryReadDic(obj, (byte)2, out int amount);
            GameUtils.TryReadDic(obj, (byte)3, out int price);
            var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
            if (meta != null)
            {
                var item = new ItemViewModel();
                item.Sprite = meta.Icon;
                item.Amount = amount;
                // Same total as in the seller list: amount × unit price.
                item.Price = price * amount;
                item.Name = meta.Name;
                BuyerViewModelList.Add(item);
            }
        }
    }

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.集市_交易记录);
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
    /// Both handlers ignore the event payload and only ask the server again for the listed goods.
    /// </summary>
    private void 交易_物品下架(EventData response)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.集市_获取上架物品);
    }

    private void 交易_物品上架(EventData response)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.集市_获取上架物品);
    }
}
