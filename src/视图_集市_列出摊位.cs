/*
 * Shows the player's market stall as ten fixed slots, filled from the server's list of goods on
 * the stall. The slots are created once in OnStart and then reused. Each opening requests the
 * stall contents, and the reply handler empties every slot and fills free ones in order. Clicking
 * an empty slot opens the listing view; clicking a filled one opens the relist view for that
 * good's serial.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class 视图_集市_列出摊位 : BaseViewModel<视图_集市_列出摊位>
{
    /// <summary>
    /// Reused slot: Setup fills it, Reset empties it, and GoodSn "" marks it as free for the next
    /// fill.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public string GoodSn;
        public PropObject Meta;
        private string _name;
        private string _desc;
        private BazaarStatusTypeCode _status;
        private int _amount;
        private float _price;
        private int _payment;
        private byte _hours;
        private bool _selected;
        private ICommand _clickCommand;
        private string _sprite;
        private bool _hasItem;

        public void Setup(string goodSn, PropObject meta, BazaarStatusTypeCode status, int amount, float singlePrice, byte hours)
        {
            GoodSn = goodSn;
            Meta = meta;
            Name = meta.Name;
            Desc = meta.Desc;
            Status = status;
            Amount = amount;
            Price = singlePrice;
            Hours = hours;
            Sprite = meta.Icon;
            HasItem = true;
        }

        /// <summary>
        /// Leaves ClickCommand and Selected untouched, so the click binding made in AddSlot
        /// survives every refresh.
        /// </summary>
        public void Reset()
        {
            GoodSn = "";
            Meta = null;
            Name = "";
            Desc = "";
            Status = 0;
            Amount = 0;
            Price = 0;
            Hours = 0;
            Sprite = "";
            Payment = 0;
            HasItem = false;
        }

        public BazaarStatusTypeCode Status { get => _status; set { SetProperty(ref _status, value); } }
        public string Name { get => _name; set { SetProperty(ref _name, value); } }
        public string Desc { get => _desc; set { SetProperty(ref _desc, value); } }
        public int Amount { get => _amount; set { SetProperty(ref _amount, value); } }
        public float Price { get => _price; set { SetProperty(ref _price, value); } }
        public int Payment { get => _payment; set { SetProperty(ref _payment, value); } }
        public byte Hours { get => _hours; set { SetProperty(ref _hours, value); } }
        public bool Selected { get => _selected; set { SetProperty(ref _selected, value); } }
        public ICommand ClickCommand { get => _clickCommand; set { SetProperty(ref _clickCommand, value); } }
        public string Sprite { get => _sprite; set { SetProperty(ref _sprite, value); } }
        public bool HasItem { get => _hasItem; set { SetProperty(ref _hasItem, value); } }
    }
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// Rebuilds exactly ten empty slots.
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
        // New slots have HasItem false and GoodSn null, so the reply handler's Reset must run
        // before they match its free-slot test on "".
        var slot = new ItemViewModel() { Status = BazaarStatusTypeCode.摊位空闲 };
        slot.ClickCommand = new DelegateCommand(() =>
        {
            ClickSlot(slot);
        });
        ViewModelList.Add(slot);
    }

    /// <summary>
    /// HasItem, not Status, decides the branch: empty slots open the listing view, filled ones pass
    /// their serial to the relist view.
    /// </summary>
    private void ClickSlot(ItemViewModel vm)
    {
        Debug.LogFormat("ClickSlot " + vm.Status);
        if (!vm.HasItem)
        {
            视图_集市_上架物品.Show("");
            return;
        }
        Debug.LogFormat("--- clicked sn " + vm.GoodSn);
        视图_集市_重新上架.Show(vm.GoodSn);
    }

    #region 基础实现
    protected override void OnStart()
    {
        ResetSlot(10);
    }

    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.集市_获取摊位商品);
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
        NetworkFactory.AddSubEventListener(SubEventCode.集市_获取摊位商品, On集市_列出摊位);
    }


    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.集市_获取摊位商品, On集市_列出摊位);
    }

    /// <summary>
    /// Every slot is reset first, so goods gone since the last refresh disappear and all slots pass
    /// the GoodSn == "" test below.
    /// </summary>
    void On集市_列出摊位(EventData response)
    {
        foreach (var item in ViewModelList)
        {
            item.Reset();
        }
        GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Data, out IList data);
        Debug.LogFormat("On集市_列出摊位 {0}", data.Count);
        // Keys per entry: 1 = serial, 2 = prop type id, 3 = amount, 4 = unit price, 5 = hours, 6 =
        // status.
        foreach (Dictionary<byte, object> obj in data)
        {
            GameUtils.TryReadDic(obj, (byte)1, out string goodSn);
            GameUtils.TryReadDic(obj, (byte)2, out short propTypeId);
            GameUtils.TryReadDic(obj, (byte)3, out int amount);
            GameUtils.TryReadDic(obj, (byte)4, out float singlePrice);
            GameUtils.TryReadDic(obj, (byte)5, out byte hour);
            GameUtils.TryReadDic(obj, (byte)6, out BazaarStatusTypeCode status);
            // Takes the first free slot; with ten slots, an eleventh entry logs an error and the
            // rest of the reply is dropped.
            var item = ViewModelList.FirstOrDefault(p => p.GoodSn == "");
            if (item == null)
            {
                Debug.LogError("摊位已满");
                return;
            }
            var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
            // An unknown type id is skipped without using up the slot, so the next entry takes it.
            if (meta == null)
                continue;
            item.Setup(goodSn, meta, status, amount, singlePrice, hour);
        }

    }

    /// <summary>
    /// Only shows a confirmation bubble; the stall is refreshed the next time the view opens.
    /// </summary>
    public void OnSellResponse(Components.Responses.SellToMarketResponse response)
    {
        视图_冒泡消息.ShowMessage("寄售成功");
    }

    public virtual void OnClickBuy()
    {

    }
    #endregion
}
