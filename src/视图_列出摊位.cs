/*
 * Shows the player's own market stalls as ten slots and keeps them in step with the server.
 * Showing the view sends a MarketList request. The MarketList sub-event reply clears every slot
 * and fills free slots in order. MarketSale and MarketRecall sub-events each send a new MarketList
 * request, so the slots refresh after a change. Clicking a slot either collects a pending payment
 * or opens the listing or relisting view, depending on its status. Listeners are added in OnEnable
 * and removed in OnDisable, so replies are handled only while the component is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Components.Responses;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_列出摊位 : BaseViewModel<视图_列出摊位>
{
    /// <summary>
    /// Bound slot list. Its length is set once in OnStart; later replies only rewrite slot contents
    /// and never add or remove slots.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// Clears the list and rebuilds it as ten fresh slots, each wired to ClickSlot through AddSlot.
    /// </summary>
    private void ResetSlot(byte amount)
    {
        ViewModelList.Clear();
        for (int i = 0; i < 10; i++)
        {
            AddSlot();
        }
    }

    private void AddSlot()
    {
        // A fresh slot is marked OnSale, as is a Reset one (status 0 is OnSale).
        ItemViewModel vm = new ItemViewModel()
        {
            Status = MarketSlotStatus.OnSale,
        };
        // The lambda captures this slot's own view model, so a click reports the slot that was
        // pressed.
        vm.ClickCommand = new DelegateCommand(() => { ClickSlot(vm); });
        ViewModelList.Add(vm);
    }

    private void ClickSlot(ItemViewModel vm)
    {
        Debug.LogFormat("ClickSlot " + vm.Status);
        // A pending payment takes priority over status: a slot with Payment above zero only sends
        // a pickup request for its Id and opens no view.
        if (vm.Payment > 0)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.MarketPickupPayment, vm.Id);
            return;
        }

        // An OnSale slot opens the listing view with an empty id. An Expired or Recall slot opens
        // the relisting view for its listing Id. Any other status does nothing.
        if (vm.Status == MarketSlotStatus.OnSale)
        {
            视图_交易_上架物品.Show(ObjectId.Empty);
        }
        else if (vm.Status == MarketSlotStatus.Expired || vm.Status == MarketSlotStatus.Recall)
        {
            视图_交易_重新上架.Show(vm.Id);
        }
    }

    protected override void OnStart()
    {
        ResetSlot(10);
    }

    protected override void OnShowStart()
    {
        // Each time the view starts showing it asks for a fresh stall list; the reply arrives
        // through the MarketList sub-event.
        NetworkFactory.SendOperationEvent(OperationEventCode.MarketList);    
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

    void OnEnable()
    {
        // These subscriptions pair one-to-one with the removals in OnDisable, which pass the same
        // method groups so the same handlers are detached.
        NetworkFactory.AddSubEventListener(SubEventCode.MarketList, 交易_列出摊位);
        NetworkFactory.AddSubEventListener(SubEventCode.MarketSale, 交易_物品上架);
        NetworkFactory.AddSubEventListener(SubEventCode.MarketRecall, 交易_物品下架);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.MarketList, 交易_列出摊位);
        NetworkFactory.RemoveSubEventListener(SubEventCode.MarketSale, 交易_物品上架);
        NetworkFactory.RemoveSubEventListener(SubEventCode.MarketRecall, 交易_物品下架);
    }
    
    /// <summary>
    /// The recall and sale sub-events carry nothing this view reads; both handlers simply request
    /// the list again.
    /// </summary>
    private void 交易_物品下架(EventData response)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.MarketList);
    }

    private void 交易_物品上架(EventData response)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.MarketList);
    }

    /// <summary>
    /// Every slot is reset first, so its Id becomes ObjectId.Empty, which marks it free. Entries
    /// are then placed into the first free slot in list order.
    /// </summary>
    private void 交易_列出摊位(EventData response)
    {
        foreach (ItemViewModel vm in ViewModelList)
        {
            vm.Reset();
        }
            
        // Parameter 1 holds the listing entries. Each entry is a byte-keyed dictionary: key 1 is
        // the id, 2 the item type, 3 the amount, 4 the price, 5 the hours and 6 the payment.
        GameUtils.TryReadDic(response.Parameters, 1, out IList itemDataList);
        Debug.LogFormat("交易_列出摊位 {0}", itemDataList.Count);
        foreach (Dictionary<byte, object> dic in itemDataList)
        {
            GameUtils.TryReadDic(dic, 1, out ObjectId key);
            GameUtils.TryReadDic(dic, 2, out short propTypeId);
            GameUtils.TryReadDic(dic, 3, out int amount);
            GameUtils.TryReadDic(dic, 4, out int price);
            GameUtils.TryReadDic(dic, 5, out byte hours);
            GameUtils.TryReadDic(dic, 6, out int payment);

            ItemViewModel vm = ViewModelList.FirstOrDefault(p => p.Id == ObjectId.Empty);
            // When no free slot is left the handler returns and ignores the remaining entries.
            // With ten slots and twelve entries, entries eleven and twelve are dropped.
            if (vm == null) return;
            PropObject meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
            // If the item type has no meta entry, the slot stays free and the next entry takes it.
            if (meta != null)
            {
                // Every entry placed here gets status Expired, so a click on it opens the
                // relisting view unless it has a payment.
                vm.Setup(key,meta, MarketSlotStatus.Expired, amount, price, hours, payment);
            }
        }
    }

    public void OnSellResponse(SellToMarketResponse response)
    {
        视图_冒泡消息.ShowMessage("寄售成功");
    }

    public virtual void OnClickBuy()
    {
        
    }
    
    /// <summary>
    /// Bindable slot state. Id and Meta are plain fields that raise no change notification; the
    /// other properties notify through SetProperty.
    /// </summary>
    public  class ItemViewModel : BindableObject
    {
        public ObjectId Id;
        public PropObject Meta;
        private string _name;
        private string _desc;
        private MarketSlotStatus _status;
        public MarketSlotStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
        private int _amount;
        private int _price;
        private int _payment;
        private byte _hours;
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
        public int Payment
        {
            get => _payment;
            set => SetProperty(ref _payment, value);
        }
        public byte Hours
        {
            get => _hours;
            set => SetProperty(ref _hours, value);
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

        private bool _hasItem;

        public bool HasItem
        {
            get => _hasItem;
            set => SetProperty(ref _hasItem,value);
        }

        public void Setup(ObjectId id, PropObject meta, MarketSlotStatus status, int amount, int singlePrice, byte hours, int payment)
        {
            Id = id;
            Meta = meta;
            Name = meta.DisplayName;
            Desc = meta.Desc;
            Status = status;
            Amount = amount;
            Price = singlePrice;
            Hours = hours;
            Sprite = meta.Icon;
            Payment = payment;
        }

        /// <summary>
        /// Returns the slot to its free state; the empty Id is the marker 交易_列出摊位 uses to find
        /// slots to fill.
        /// </summary>
        public void Reset()
        {
            Id = ObjectId.Empty;
            Meta = null;
            Name = "";
            Desc = "";
            Status = 0;
            Amount = 0;
            Price = 0;
            Hours = 0;
            Sprite = "";
            Payment = 0;
        }
    }
}
