/*
 * Handles item use in battle. On init it requests the owner's battle items from the server and
 * opens the item node for a 人物 or 武将 owner. The response fills the bound item list. Clicking an
 * item goes through the static Instance to SetFunctionId, which records the item and shows target
 * selection. A target click then sends a Props action carrying the item's meta Id. Each Awake
 * overwrites Instance, so item clicks reach the component that awoke most recently.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class BI_道具 : BattleInstruction
{
    public static BI_道具 Instance;

    private 道具视图 vm;
    [HideInInspector]
    public ObjectId functionId;
    public PropObject meta;

    private void Awake()
    {
        Instance = this;
        vm = new 道具视图();

        // Registered here and removed in OnDestroy, so the listener lasts as long as this
        // component.
        NetworkFactory.AddResponseListener(OperationCode.LoadBattleProps, OnLoadBattleProps);
        BindingHelper.AddSource("道具视图", vm);
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
        NetworkFactory.RemoveResponseListener(OperationCode.LoadBattleProps, OnLoadBattleProps);
    }

    public override void OnInit()
    {
        // Clears any previous pick, including meta, so OnClickTarget asks for a new item.
        functionId = ObjectId.Empty;
        meta = null;
        // The owner value is sent as a single byte, the request's only argument.
        NetworkFactory.SendOperation(OperationCode.LoadBattleProps, (byte) BiOwner);
        if (BiOwner == BiOwner.人物)
            GoToNode("人物道具");
        if (BiOwner == BiOwner.武将)
            GoToNode("武将道具");
    }


    public void OnLoadBattleProps(ExitGames.Client.Photon.OperationResponse response)
    {
        Debug.LogFormat("OnLoadBattlePropsResponse");
        // Items are read from response parameter key 1. The list is cleared before the null check,
        // so a missing list leaves the view empty rather than stale.
        GameUtils.TryReadDic<IList>(response.Parameters, 1, out var items);

        vm.ViewModelList.Clear();
        if (items == null)
            return;
        // Each entry is a byte-keyed dictionary. The casts require ItemId to be an ObjectId,
        // MetaId a short and Amount an int; any other stored type throws InvalidCastException.
        foreach (Dictionary<byte, object> p in items)
        {
            var itemId = (ObjectId) p[(byte) BagItemCode.ItemId];
            var metaId = (short) p[(byte) BagItemCode.MetaId];
            var amount = (int) p[(byte) BagItemCode.Amount];

            var item = new ItemViewModel(itemId, metaId, amount);
            vm.ViewModelList.Add(item);
        }
    }

    public override void OnClickTarget(CombatSeat seat)
    {
        if (meta == null)
        {
            视图_冒泡消息.ShowMessage("先选择道具");
            Debug.LogFormat("先选择道具");
            return;
        }

        // The matching instruction record only decides whether to send. The action carries meta.Id
        // as its item argument, not functionId.
        var obj = MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.SkillName == meta.Name);
        if (obj != null)
            SendAction("道具", seat, BattleInstructionType.Props, 0, meta.Id, ObjectId.Empty);
    }

    public void SetFunctionId(ObjectId id, PropObject meta)
    {
        functionId = id;
        this.meta = meta;
        // Picking an item goes straight to target selection. The prompt depends on the owner type
        // and shows the item's name and description.
        if (BiOwner == BiOwner.人物)
            ShowSelectTarget("选择人物道具目标", this.meta.Name, this.meta.Desc);
        if (BiOwner == BiOwner.武将)
            ShowSelectTarget("选择武将道具目标", this.meta.Name, this.meta.Desc);
    }

    public class 道具视图 : BindableObject
    {
        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    }

    public class ItemViewModel : BindableObject
    {
        private readonly PropObject meta;

        private bool _active;
        private string _sprite;
        public ObjectId Id;


        public ItemViewModel(ObjectId id, int metaId, int amount)
        {
            Id = id;
            // Display data comes from the first prop record whose Id equals metaId.
            meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == metaId);
            ClickCommand = new DelegateCommand(OnClick);
            Sprite = meta.Icon;
            Amount = amount;
        }

        private void OnClick()
        {
            // Routes the click to the shared Instance, passing this entry's bag id and prop
            // record.
            Instance.SetFunctionId(Id, meta);
        }

        public string Name => meta.Name;

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        private int _amount;

        public int Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }
    }
}
