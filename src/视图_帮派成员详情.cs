/*
 * Fills and shows a detail panel for one faction member when the server sends a FactionPlayerInfo
 * sub-event, and turns a server-chosen list of menu codes into clickable actions. While the
 * component is enabled, the handler reads the event, sets the bound name, number, faction and
 * portrait properties, rebuilds ItemList and shows the view. A menu click sends an operation,
 * using the item's code as the operation code, for the member id kept from the latest event, then
 * hides the view. The Id field is the only state the event handler and the click handler share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_帮派成员详情 : BaseViewModel<视图_帮派成员详情>
{
    /// <summary>
    /// Written by the event handler and read by OnClickMenu, so a click always targets the member
    /// from the most recent event; it holds its default value until one arrives.
    /// </summary>
    private ObjectId Id;

    public string Sprite
    {
        get => _sprite;
        set => this.SetProperty(ref _sprite, value);
    }


    public string PlayerId
    {
        get => _playerId;
        set => this.SetProperty(ref _playerId, value);
    }

    public string PlayerName
    {
        get => _playerName;
        set => this.SetProperty(ref _playerName, value);
    }

    public string FactionName
    {
        get { return _factionName; }
        set { this.SetProperty(ref _factionName, value, "FactionName"); }
    }


    private string _sprite;
    private string _playerId;
    private string _playerName;
    /// <summary>
    /// Initial faction text, shown until the first event overwrites it.
    /// </summary>
    private string _factionName = "无";

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable ties event delivery to the enabled state;
    /// both calls must pass the same handler so the removal matches.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.FactionPlayerInfo, 帮派_成员详情);
    }


    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.FactionPlayerInfo,
            帮派_成员详情);
    }

    private void 帮派_成员详情(EventData eventData)
    {
        // Parameters are read by fixed numeric keys 1 to 6, which must match the layout the server
        // uses for this event.
        GameUtils.TryReadDic(eventData.Parameters, 1, out ObjectId playerId);
        GameUtils.TryReadDic(eventData.Parameters, 2, out int number);
        GameUtils.TryReadDic(eventData.Parameters, 3, out byte characterId);
        GameUtils.TryReadDic(eventData.Parameters, 4, out string playerName);
        GameUtils.TryReadDic(eventData.Parameters, 5, out string factionName);
        GameUtils.TryReadDic(eventData.Parameters, 6, out IList menuList);
        Debug.LogFormat("帮派_成员详情" + playerId);


        Id = playerId;
        // The numeric member number is shown as plain decimal text, for example 1024 becomes
        // "1024".
        PlayerId = number.ToString();
        PlayerName = playerName;
        FactionName = factionName;

        // Cleared first so menu entries from a previously shown member do not remain.
        ItemList.Clear();
        // Each element is unboxed as a short, and codes not defined in OperationMenuCode are
        // skipped, so an unknown code produces no button.
        foreach (short item in menuList)
        {
            if (Enum.IsDefined(typeof(OperationMenuCode), item))
            {
                var itemViewModel = new ItemViewModel((OperationMenuCode)item);
                // itemViewModel is declared inside the loop, so each closure captures its own item
                // and reports its own code.
                itemViewModel.ClickCommand = new DelegateCommand(() =>
                {
                    OnClickMenu(itemViewModel);
                }, null);
                ItemList.Add(itemViewModel);
            }
        }


        // Finds the character row whose Id equals the received characterId and uses that model's
        // icon prefab name as the portrait.
        var model =
            MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterId)
                .ModelMeta;
        Sprite = model.IconPrefab;

        // Called last, so the panel appears with every property already filled.
        View.Show(true);
    }

    public class ItemViewModel : BindableObject
    {
        public ItemViewModel(OperationMenuCode item)
        {
            MenuCode = item;
            Title = this.MenuCode.ToString();
        }

        private string _title;

        public readonly OperationMenuCode MenuCode;

        public string Title
        {
            get => _title;
            set => this.SetProperty(ref _title, value);
        }


        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => this.SetProperty(ref _clickCommand, value);
        }
    }

    private void OnClickMenu(ItemViewModel vm)
    {
        // The cast keeps the numeric value, so each menu code must equal the operation code it is
        // meant to trigger.
        NetworkFactory.SendOperationEvent((OperationEventCode)vm.MenuCode, new object[] { Id });
        View.Hide(true);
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


    public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();
}
