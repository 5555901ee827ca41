/*
 * Shows the player's trade records as two lists filled from one server reply. OnShowStart sends
 * CH_TRADE_TRADE_VIEW_ROLE each time the view opens. The matching sub-event, handled only while
 * the component is enabled, carries seller rows in parameter 1 and buyer rows in parameter 2. Both
 * lists are cleared and rebuilt from those rows, and each row shows its total value rather than
 * its unit price.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_交易记录 : BaseViewModel<视图_交易记录>
{
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.CH_TRADE_TRADE_VIEW_ROLE, 交易_交易记录);

    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.CH_TRADE_TRADE_VIEW_ROLE , 交易_交易记录);

    }

    /// <summary>
    /// Each row dictionary holds the prop type id at key 1, the count at key 2 and the unit price
    /// at key 3. Rows whose prop type has no PropObject are skipped.
    /// </summary>
    private void 交易_交易记录(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList p1);
        GameUtils.TryReadDic(response.Parameters, 2, out IList p2);
        
        Debug.LogFormat("交易_交易记录 {0},{1}", p1.Count,p2.Count);
        
        SellerViewModelList.Clear();
        foreach (Dictionary<byte, object> p in p1)
        {
            GameUtils.TryReadDic(p, 1, out short propTypeId);
            GameUtils.TryReadDic(p, 2, out int leftCount);
            GameUtils.TryReadDic(p, 3, out int price);
           
            var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(x => x.Id == propTypeId);

            if (meta != null)
            {
                // Price holds the row total, so a unit price of 20 with a count of 3 shows 60.
                var vm = new ItemViewModel
                {
                    Sprite = meta.Icon,
                    Amount = leftCount,
                    Price = price * leftCount,
                    Name = meta.Name
                };
                
                SellerViewModelList.Add(vm);
            }
        }


        
        // Buyer rows use the same keys and the same total-price rule as seller rows.
        BuyerViewModelList.Clear();
        foreach (Dictionary<byte, object> p in p2)
        {
            GameUtils.TryReadDic(p, 1, out short propTypeId);
            GameUtils.TryReadDic(p, 2, out int leftCount);
            GameUtils.TryReadDic(p, 3, out int price);
           
            var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(x => x.Id == propTypeId);

            if (meta != null)
            {
                var vm = new ItemViewModel
                {
                    Sprite = meta.Icon,
                    Amount = leftCount,
                    Price = price * leftCount,
                    Name = meta.Name
                };
                
                BuyerViewModelList.Add(vm);
            }
        }



    }
    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.CH_TRADE_TRADE_VIEW_ROLE);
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
    /// Ignores the event data and only sends CH_TRADE_LIST_ROLE.
    /// </summary>
    private void 交易_物品下架(EventData response)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.CH_TRADE_LIST_ROLE);
    }


    /// <summary>
    /// Same as 交易_物品下架: ignores the event data and sends CH_TRADE_LIST_ROLE.
    /// </summary>
    private void 交易_物品上架(EventData response)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.CH_TRADE_LIST_ROLE);
    }

    #region 数据绑定

    /// <summary>
    /// Filled from parameter 1 of the record reply.
    /// </summary>
    public ObservableList<ItemViewModel> SellerViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    
    /// <summary>
    /// Filled from parameter 2 of the record reply.
    /// </summary>
    public ObservableList<ItemViewModel> BuyerViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    #endregion
    
    /// <summary>
    /// Display-only row with a name, count, total price and icon; unlike the relist view's row, it
    /// has no id, meta or click command.
    /// </summary>
    public class ItemViewModel : BindableObject
    {

        #region 数据绑定

        private string _name;


        private int _amount;
        
        private int _price;

        private string _sprite;
        


        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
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
        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }
        #endregion
    }
    
}
