/*
 * Lists the character's items of one kind so the player can use them. Show looks up the kind's
 * meta row, sets PropName, sends a list request and opens the view. The reply handler rebuilds
 * ViewModelList from that reply, and each row's click sends a use request carrying its own
 * instance id. Update and removal events then patch single rows by instance id. Listeners exist
 * only between OnEnable and OnDisable, so replies that arrive while the component is disabled are
 * not seen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_角色使用道具 : BaseViewModel<视图_角色使用道具>
{
    private string _propName;

    private void OnEnable()
    {
        // Each listener added here is removed in OnDisable with the same handler, so the pairs
        // must be kept in step when events are added.
        NetworkFactory.AddSubEventListener(SubEventCode.角色_使用道具返回, 道具_角色使用道具列表);
        NetworkFactory.AddSubEventListener(SubEventCode.道具_道具更新返回, 道具_更新);
        NetworkFactory.AddSubEventListener(SubEventCode.道具_道具脱垂返回, 道具_删除);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_使用道具返回, 道具_角色使用道具列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.道具_道具更新返回, 道具_更新);
        NetworkFactory.RemoveSubEventListener(SubEventCode.道具_道具脱垂返回, 道具_删除);
    }

    /// <summary>
    /// Key 1 holds the instance id and key 2 the new amount; an id with no row in the list is
    /// ignored.
    /// </summary>
    private void 道具_更新(EventData eventData)
    {
        MongoDB.Bson.ObjectId id;
        eventData.Parameters.TryReadDic(1, out id);
        int amount;
        eventData.Parameters.TryReadDic(2, out amount);
        var viewModel = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (viewModel != null)
        {
            viewModel.Amount = amount;
        }
    }

    /// <summary>
    /// An id not present in the list is a no-op, so repeated removal events are harmless.
    /// </summary>
    private void 道具_删除(EventData eventData)
    {
        MongoDB.Bson.ObjectId id;
        eventData.Parameters.TryReadDic(1, out id);
        var viewModel = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (viewModel != null)
        {
            ViewModelList.Remove(viewModel);
        }
    }

    /// <summary>
    /// Binding row for one item instance. Meta is fixed at construction, and Sprite is copied from
    /// Meta.Icon once, while Amount raises change notifications when the update event sets it.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private ICommand _clickCommand;

        public readonly PropObject Meta;
        public MongoDB.Bson.ObjectId Id;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { this.SetProperty(ref _clickCommand, value, "ClickCommand"); }
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set { this.SetProperty(ref _sprite, value, "Sprite"); }
        }

        private int _amount;

        public int Amount
        {
            get { return _amount; }
            set { this.SetProperty(ref _amount, value, "Amount"); }
        }

        /// <summary>
        /// meta must be non-null because Meta.Icon is read here; AddItem only calls this after its
        /// null check.
        /// </summary>
        public ItemViewModel(MongoDB.Bson.ObjectId id, PropObject meta, int amount)
        {
            this.Id = id;
            Meta = meta;
            Amount = amount;
            Sprite = Meta.Icon;
        }
        
        
    }


    /// <summary>
    /// Clearing first makes each reply a full replacement rather than an append. Within each entry,
    /// key 0 is the instance id, key 2 the kind id and key 3 the amount.
    /// </summary>
    private void 道具_角色使用道具列表(EventData response)
    {
        IList list;
        response.Parameters.TryReadDic(1, out list);

        ViewModelList.Clear();
        foreach (Dictionary<byte, object> i in list)
        {
            MongoDB.Bson.ObjectId id;
            i.TryReadDic(0, out id);
            int amount;
            i.TryReadDic(3, out amount);
            short id1;
            i.TryReadDic(2, out id1);
            // The short kind id widens to int to match the meta table's Id comparison in AddItem.
            AddItem(id, id1, amount);
        }
    }
    
    
    /// <summary>
    /// A kind id with no meta row is logged and skipped.
    /// </summary>
    private void AddItem(MongoDB.Bson.ObjectId id, int propTypeId, int amount)
    {
        var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta == null)
        {
            Debug.LogErrorFormat("道具_角色使用道具列表 找不到道具 {0}", propTypeId);
            return;
        }
        var vm = new ItemViewModel(id, meta, amount);
        // The lambda captures this row's vm, so each button sends its own instance id rather than
        // the last one added.
        vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
        
        
        ViewModelList.Add(vm);
    }
    
    private void OnClickItem(ItemViewModel vm)
    {
        // The payload is the instance id followed by a fixed byte 1.
        NetworkFactory.SendOperationEvent(OperationEventCode.角色_使用道具, new object[] { vm.Id, (byte)1});
    }

    
    /// <summary>
    /// An observable list, so the bound view follows each Add, Remove and Clear without a manual
    /// refresh.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>(); 

    /// <summary>
    /// An unknown kind id does nothing at all: no title, no request, no view. The kind id is sent
    /// as a short. PropName is set before the view is shown, so the title is ready on open.
    /// </summary>
    public static void Show(int propTypeId)
    {
        PropObject meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta != null)
        {
            Instance.PropName = meta.Name;
            NetworkFactory.SendOperationEvent(OperationEventCode.角色_使用道具列表, new object[] { (short)propTypeId });
            Instance.View.Show(true);
        }
    }
    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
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

    
    public string PropName
    {
        get { return _propName; }
        set
        {
            SetProperty(ref _propName, value,"PropName");
        }
    }
}
