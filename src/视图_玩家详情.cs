/*
 * A player detail popup is backed by this view model. While the component is enabled, sub-event
 * 2500 delivers a character id, player id, character type, name, faction and menu codes under keys
 * 1–6. The handler fills the bound properties, builds ItemList from the menu codes, takes the
 * portrait from CharacterObject meta and shows _ViewDetail. Clicking a menu entry sends that
 * entry's code as an operation event with the stored character id, then hides both views.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using ICommand = Peppermint.DataBinding.ICommand;

public class 视图_玩家详情 : BaseViewModel<视图_玩家详情>
{
    /// <summary>
    /// This is a second UIView. The 2500 handler shows it, and OnClickMenu hides it together with
    /// View.
    /// </summary>
    public UIView _ViewDetail;
    private MmoItemBinder mmo;
    /// <summary>
    /// Both subscriptions are paired with removals in OnDisable. An extra += without a matching -=
    /// would call handlers twice.
    /// </summary>
    void OnEnable()
    {
        PlayerInputController.OnClickGroundAction += OnClickGround;
        NetworkFactory.AddSubEventListener((SubEventCode) 2500, 玩家详情);
    }

    void OnDisable()
    {
        PlayerInputController.OnClickGroundAction -= OnClickGround;
        NetworkFactory.RemoveSubEventListener((SubEventCode) 2500, 玩家详情);
    }
    
    private void OnClickGround(Vector3 position, List<GameObject> items)
    {
    }

    public void OnClickHeadIcon()
    {
        // Nothing is sent while mmo is null.
        if (mmo != null)
            NetworkFactory.SendOperationEvent(OperationEventCode.查看玩家, new object[] { mmo.ViewModel.Id });
    }

    /// <summary>
    /// Holds key 1 of the latest 2500 reply. OnClickMenu sends this value, so menu clicks target
    /// the most recently received player.
    /// </summary>
    private ObjectId Id;

    private string _sprite;
    public string Sprite
    {
        get => _sprite;
        set
        {
            SetProperty(ref _sprite, value);
        }
    }
    

    public class ItemViewModel : BindableObject
    {
        public readonly OperationMenuCode MenuCode;
        private string _title;
        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }

        public ItemViewModel(OperationMenuCode item)
        {
            MenuCode = item;
            // The title is the enum member's name as given by ToString.
            Title = MenuCode.ToString();
        }

        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
            }
        }
    }

    private void 玩家详情(EventData eventData)
    {
        GameUtils.TryReadDic(eventData.Parameters, (byte) 1, out ObjectId characterId);
        GameUtils.TryReadDic(eventData.Parameters, (byte) 2, out int playerId);
        GameUtils.TryReadDic(eventData.Parameters, (byte) 3, out byte characterType);
        GameUtils.TryReadDic(eventData.Parameters, (byte) 4, out string playerName);
        GameUtils.TryReadDic(eventData.Parameters, (byte) 5, out string factionName);
        GameUtils.TryReadDic(eventData.Parameters, (byte) 6, out IList menu);

        Id = characterId;
        PlayerId = playerId.ToString();
        PlayerName = playerName;
        FactionName = factionName;
        ItemList.Clear();
        // Each code is read as short. Codes not defined in OperationMenuCode are skipped, so a
        // menu with one defined and one undefined code yields a single entry.
        foreach (short code in menu)
        {
            if (!System.Enum.IsDefined(typeof(OperationMenuCode), code)) continue;
            ItemViewModel vm = new ItemViewModel((OperationMenuCode) code);
            vm.ClickCommand = new DelegateCommand(() => OnClickMenu(vm));
            ItemList.Add(vm);
        }

        // The first CharacterObject whose Id equals characterType supplies ModelMeta, and its
        // IconPrefab becomes the portrait.
        var modeMeta = MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterType).ModelMeta;
        Sprite = modeMeta.IconPrefab;
        // The panel is shown only after every field and the menu list have been set.
        _ViewDetail.Show();
    }

    private void OnClickMenu(ItemViewModel vm)
    {
        // MenuCode is cast straight to OperationEventCode, so each menu code's number is also the
        // event code that gets sent.
        NetworkFactory.SendOperationEvent((OperationEventCode)vm.MenuCode, new object[]{Id});
        View.Hide();
        _ViewDetail.Hide();
    }

    public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();


    private string _playerId;
    public string PlayerId
    {
        get => _playerId;
        set
        {
            SetProperty(ref _playerId, value);
        }
    }


    private string _playerName;

    public string PlayerName
    {
        get => _playerName;
        set
        {
            SetProperty(ref _playerName, value);
        }
    }

    /// <summary>
    /// "无" is shown until the first reply sets FactionName.
    /// </summary>
    private string _factionName = "无";

    public string FactionName
    {
        get => _factionName;
        set
        {
            SetProperty(ref _factionName, value);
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
}
