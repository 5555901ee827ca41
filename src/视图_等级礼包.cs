/*
 * Shows the level gift list and lets the player claim entries over the network. Showing the view
 * sends a list request, and the list event clears ViewModelList and rebuilds one ItemViewModel per
 * entry. Each item gets its prop icons from the PropObject meta table. A reminder event stores a
 * single award id, and only items built after that get ShowRedRing set, so the reminder must
 * arrive before the list to mark anything. Clicking an item clears that mark and sends a claim,
 * and the claim event sets Received on the item with the matching id.
 */
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class 视图_等级礼包 : BaseViewModel<视图_等级礼包>
{
    /// <summary>
    /// Rebuilt from scratch on every list event. The claim handler searches it by AwardId.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// Award id from the latest reminder event. AddAwardItem compares it with each new item, and
    /// clicking any item resets it to 0.
    /// </summary>
    private short _redRingAwardId;

    /// <summary>
    /// Handlers are attached only while the component is enabled, so events that arrive while it is
    /// disabled are not seen.
    /// </summary>
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.等级礼包_列表, On等级礼包_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.等级礼包_领取, On等级礼包_领取);
        
        NetworkFactory.AddSubEventListener(SubEventCode.等级礼包提醒, On等级礼包提醒);
    }
    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.等级礼包_列表, On等级礼包_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.等级礼包_领取, On等级礼包_领取);
        
        NetworkFactory.RemoveSubEventListener(SubEventCode.等级礼包提醒, On等级礼包提醒);
    }
    
    /// <summary>
    /// Only records the id and does not update items already in ViewModelList, so the mark appears
    /// on the next list rebuild.
    /// </summary>
    void On等级礼包提醒(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out short awardId);
        
        _redRingAwardId = awardId;
    }
    /// <summary>
    /// Marks the first item whose AwardId matches. A claim for an id that is not in the list is
    /// ignored.
    /// </summary>
    void On等级礼包_领取(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out short awardId);
        
        ItemViewModel itemVM = ViewModelList.FirstOrDefault(p => p.AwardId == awardId);
        if (itemVM != null) itemVM.Received = true;
    }
    /// <summary>
    /// Each entry is a byte-keyed dictionary: key 1 is the id, 2 the name, 3 the received flag and
    /// 4 a list of prop id/amount pairs. The Cast only succeeds if every element of that list is an
    /// IntIntItem.
    /// </summary>
    void On等级礼包_列表(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList list);
        
        ViewModelList.Clear();
        foreach (Dictionary<byte, object> item in list)
        {
            GameUtils.TryReadDic(item, 1, out short awardId);
            GameUtils.TryReadDic(item, 2, out string awardName);
            GameUtils.TryReadDic(item, 3, out bool received);
            GameUtils.TryReadDic(item, 4, out IList propList);

            AddAwardItem(awardId, awardName, propList.Cast<IntIntItem>().ToList(), received);
        }
    }
    

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.等级礼包_列表);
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

    void AddAwardItem(short awardId, string awardName, List<IntIntItem> props, bool received)
    {
        var vm = new ItemViewModel();
        vm.AwardName = awardName;
        vm.AwardId = awardId;
        vm.Received = received;
        // The lambda captures this vm, so each item's command claims its own award.
        vm.ClickCommand = new DelegateCommand(() => { OnClickCommand(vm); });

        if (vm.AwardId == _redRingAwardId) vm.ShowRedRing = true;

        // Props whose id has no PropObject meta entry are skipped, so an item can show fewer props
        // than the server sent.
        foreach (var item in props)
        {
            PropObject meta = Hope.Common.Meta.MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            if (meta != null)
            {
                vm.PropList.Add(new PropItemViewModel(meta, item.V));
            }
        }

        ViewModelList.Add(vm);
    }

    void OnClickCommand(ItemViewModel vm)
    {
        // Clearing the stored id keeps the ring from coming back on the next list rebuild.
        _redRingAwardId = 0;
        vm.ShowRedRing = false;
        NetworkFactory.SendOperationEvent(OperationEventCode.等级礼包_领取, vm.AwardId);
    }

    public class ItemViewModel : BindableObject
    {
        public short AwardId;

        private string _awardName;

        public string AwardName
        {
            get { return _awardName; }
            set { SetProperty(ref _awardName, value); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }


        private bool _received;

        public bool Received
        {
            get { return _received; }
            set { SetProperty(ref _received, value); }
        }

        private bool _showRedRing;

        public bool ShowRedRing
        {
            get { return _showRedRing; }
            set { SetProperty(ref _showRedRing, value); }
        }


        public ObservableList<PropItemViewModel> PropList { get; set; } = new ObservableList<PropItemViewModel>();
    }

    public class PropItemViewModel : BindableObject
    {
        /// <summary>
        /// Clicking the prop opens 视图_道具静态详情 for this meta, and Sprite takes the meta's Icon.
        /// </summary>
        public PropItemViewModel(PropObject meta, int amount)
        {
            ClickPropMeta = new DelegateCommand(() => { 视图_道具静态详情.Show(meta); });
            Sprite = meta.Icon;
            Amount = amount;
        }

        private int _amount;

        public int Amount
        {
            get { return _amount; }
            set { SetProperty(ref _amount, value); }
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }

        private ICommand _clickPropMeta;

        public ICommand ClickPropMeta
        {
            get { return _clickPropMeta; }
            set { SetProperty(ref _clickPropMeta, value); }
        }
    }
}
