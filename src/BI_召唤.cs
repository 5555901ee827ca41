/*
 * Battle instruction for calling a pet into combat. OnInit clears the chosen id, requests the
 * player's battle pets and moves to the "人物召唤" node. The response handler then rebuilds a bound
 * list of row view models from the returned dictionaries. Clicking a row goes through the static
 * Instance to SetFunctionId, which rejects unknown ids and pets whose status is Fight or Call.
 * Otherwise it sends a Call action with the pet id if a "召唤" instruction record exists. The
 * response listener is registered from Awake to OnDestroy, not per OnInit.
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

public class BI_召唤 : BattleInstruction
{
    public static BI_召唤 Instance;

    #region 脚本生成代码区域

    public class 召唤视图 : BindableObject
    {
        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    }

    /// <summary>
    /// Row for one pet, bound to its nickname, level, active flag, battle status and icon.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private AnimalObject meta;

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value, "ClickCommand");
        }

        private int _stage;

        public int Stage
        {
            get => _stage;
            set => SetProperty(ref _stage, value, "Stage");
        }

        private int _level;

        public int Level
        {
            get => _level;
            set => SetProperty(ref _level, value, "Level");
        }

        private string _nickName;

        public string NickName
        {
            get => _nickName;
            set => SetProperty(ref _nickName, value, "NickName");
        }

        public ObjectId Id = ObjectId.Empty;

        private bool _active;

        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value, "Active");
        }

        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value, "Sprite");
        }

        private AnimalBattleStatus _status;

        public AnimalBattleStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value, "Status");
        }

        /// <summary>
        /// Resolves the animal meta record by metaId and reads its icon path immediately, so the
        /// metaId must exist in the animal table for the icon to load.
        /// </summary>
        public ItemViewModel(ObjectId id, int metaId)
        {
            Id = id;
            meta = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == metaId);
            ClickCommand = new DelegateCommand(OnClick);
            Sprite = meta.PrefabModel.IconPrefab;
        }

        /// <summary>
        /// Goes through the static Instance, so the current BI_召唤 receives the pick.
        /// </summary>
        void OnClick()
        {
            BI_召唤.Instance.SetFunctionId(Id);
        }
    }

    #endregion

    #region VModel

    召唤视图 vm;

    #endregion

    /// <summary>
    /// Id of the pet picked in this round. It is reset to Empty on each OnInit and set by
    /// SetFunctionId even when the pick is then rejected.
    /// </summary>
    [HideInInspector]
    public MongoDB.Bson.ObjectId functionId;

    public Hope.Common.Meta.Model.PropObject meta;

    private void Awake()
    {
        Instance = this;
        vm = new 召唤视图();
        NetworkFactory.AddResponseListener(OperationCode.LoadBattleAnimals, OnLoadBattleAnimalsResponse);
        // The list view model, not this component, is the binding source, registered under the
        // name "召唤视图".
        BindingHelper.AddSource("召唤视图", vm);
    }

    // Use this for initialization
    private void Start()
    {
    }

    private void OnDestroy()
    {
        NetworkFactory.RemoveResponseListener(OperationCode.LoadBattleAnimals, OnLoadBattleAnimalsResponse);
    }

    public override void OnInit()
    {
        functionId = MongoDB.Bson.ObjectId.Empty;
        NetworkFactory.SendOperation(OperationCode.LoadBattleAnimals);
        GoToNode("人物召唤");
    }

    public void OnLoadBattleAnimalsResponse(OperationResponse response)
    {
        // The list is cleared before parsing, so a response without parameter 1 leaves it empty.
        vm.ViewModelList.Clear();
        IList AnimalList;
        response.Parameters.TryReadDic(1, out AnimalList);
        if (AnimalList == null)
        {
            return;
        }
        foreach (Dictionary<byte, object> dic in AnimalList)
        {
            // Each entry is a byte-keyed dictionary, and these are unboxing casts, so each stored
            // value must have exactly the cast type, for example MetaId must be a short. Otherwise
            // an InvalidCastException is thrown.
            ObjectId id = (ObjectId)dic[(byte)AnimalParameterCode.Id];
            short metaId = (short)dic[(byte)AnimalParameterCode.MetaId];
            string nickName = (string)dic[(byte)AnimalParameterCode.NickName];
            int level = (int)dic[(byte)AnimalParameterCode.Level];
            bool active = (bool)dic[(byte)AnimalParameterCode.Active];
            ItemViewModel itemViewModel = new ItemViewModel(id, metaId);
            itemViewModel.NickName = nickName;
            itemViewModel.Level = level;
            itemViewModel.Active = active;
            itemViewModel.Status = (AnimalBattleStatus)dic[(byte)AnimalParameterCode.Status];
            vm.ViewModelList.Add(itemViewModel);
        }
    }

    public override void OnClickTarget(CombatSeat seat)
    {
        return;
    }

    public void SetFunctionId(ObjectId id)
    {
        functionId = id;

        var item = vm.ViewModelList.FirstOrDefault(p => p.Id == id);
        if (item == null)
        {
            视图_冒泡消息.ShowMessage("目标不存在");
            return;
        }

        if (item.Status == AnimalBattleStatus.Fight)
        {
            视图_冒泡消息.ShowMessage("出战中的武将不能再次出战");
            return;
        }

        if (item.Status == AnimalBattleStatus.Call)
        {
            视图_冒泡消息.ShowMessage("已出战的武将不能再次出战");
            return;
        }

        // The instruction record is only checked for existence. SendAction receives the name, the
        // Call type, zeros and the pet id.
        BattleInstructionObject spell =
            MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.SkillName == "召唤");
        if (spell != null)
        {
            SendAction("召唤", null, BattleInstructionType.Call, 0, 0, id);
        }
    }
}
