/*
 * Shows incoming requests to join the player's team. OnShowStart asks the server for the list. The
 * reply event, handled only while enabled, clears ItemList and rebuilds one row per applicant, and
 * each row's accept command sends that applicant's Id back to the server. Clearing the list is
 * also just a server request: ItemList itself changes only when a fresh list arrives or OnStart
 * empties it.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
public class 视图_组队_申请列表 : BaseViewModel<视图_组队_申请列表>
{
    public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();

    public class ItemViewModel : BindableObject
    {
        public ObjectId Id
        {
            get => _id;
            set => this.SetProperty(ref _id, value);
        }
        public string Name
        {
            get => _name;
            set => this.SetProperty(ref _name, value);
        }

        public int Level
        {
            get => _level;
            set => this.SetProperty(ref _level, value);
        }
        public string Race
        {
            get => _race;
            set => this.SetProperty(ref _race, value);
        }
        public string Gender
        {
            get => _gender;
            set => this.SetProperty(ref _gender, value);
        }

        public ICommand ClickAcceptCommand
        {
            get => _clickAcceptCommand;
            set => this.SetProperty(ref _clickAcceptCommand, value);
        }

        private ICommand _clickAcceptCommand;
        private ObjectId _id;
        private string _name;
        private int _level;
        private string _race;
        private string _gender;
        /// <summary>
        /// Gender and Race come from the character meta entry's values via ToString, not from the
        /// server payload.
        /// </summary>
        public ItemViewModel(ObjectId id, int level, string playerName, CharacterObject characterObject)
        {
            Id = id;
            Level = level;
            Name = playerName;
            Gender = characterObject.Gender.ToString();
            Race = characterObject.Race.ToString();
        }
    }
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_获取申请列表, 队伍_获取申请列表);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_获取申请列表, 队伍_获取申请列表);
    }
    /// <summary>
    /// Each entry is a byte-keyed dictionary: 1 is the applicant Id, 2 the name, 3 the level, and 4
    /// the character model id stored as a byte. The list is cleared first, so each reply replaces
    /// the rows instead of adding to them.
    /// </summary>
    void 队伍_获取申请列表(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList Tms);
        Debug.LogFormat($"---- 收到了队员申请列表 {Tms.Count}");
        ItemList.Clear();
        foreach (Dictionary<byte, object> o in Tms)
        {
            GameUtils.TryReadDic(o, 1, out ObjectId _id);
            GameUtils.TryReadDic(o, 2, out string _playername);
            GameUtils.TryReadDic(o, 3, out int _level);
            GameUtils.TryReadDic(o, 4, out byte modelId);
            // An applicant whose model id has no CharacterObject meta entry gets no row.
            var modelMeta = MetaTable<CharacterObject>.ItemList
            .FirstOrDefault(p => p.Id == modelId);
            if (modelMeta != null)
            {
                var vm = new ItemViewModel(_id, _level, _playername, modelMeta);
                // The lambda captures this row's vm, so each row accepts its own applicant.
                vm.ClickAcceptCommand = new DelegateCommand(() =>
                {
                    OnClickAccept(vm);
                });
                ItemList.Add(vm);
            }
        }
    }

    void OnClickAccept(ItemViewModel vm)
    {
        Debug.LogFormat($"你接受了" + vm.Name);
        // Sends only the applicant Id. The row stays in the list until a new list event rebuilds
        // it.
        NetworkFactory.SendOperationEvent(OperationEventCode.队伍_接受入队申请, vm.Id);
    }

    public void 清空列表()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.队伍_清空申请列表);
    }

    protected override void OnStart()
    {
        ItemList.Clear();
    }

    /// <summary>
    /// Requesting on every show refreshes the list each time the panel opens.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.队伍_获取申请列表);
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
}
