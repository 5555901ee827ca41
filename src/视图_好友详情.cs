/*
 * A popup menu of actions for one friend. The CM_FriendMenu event carries the friend's ObjectId, a
 * numeric player id, a character id, a name, a faction name and a list of menu codes. The handler
 * fills the bindable fields, builds one entry for each code defined in OperationMenuCode, resolves
 * the icon and shows the view. Clicking an entry sends an operation with the stored friend id and
 * hides the view.
 */
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using System.Collections;
using System.Linq;
using UnityEngine;

public class 视图_好友详情 : BaseViewModel<视图_好友详情>
{
    /// <summary>
    /// The friend's id from the last CM_FriendMenu event; it is sent as the only parameter of every
    /// menu operation.
    /// </summary>
    MongoDB.Bson.ObjectId Id;
    private string _sprite;
    private string _playerId;
    private string _playerName;
    public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();
    /// <summary>
    /// Shows "无" only until the first event arrives; after that the handler overwrites it with the
    /// value read from Name2.
    /// </summary>
    string _factionName = "无";

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.CM_FriendMenu, 好友_菜单);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.CM_FriendMenu, 好友_菜单);
    }

    private void 好友_菜单(EventData eventData)
    {
        byte characterId;
        MongoDB.Bson.ObjectId cmId;
        GameUtils.TryReadDic(eventData.Parameters, (byte)ParameterCode.Id, out cmId);
        int playerId;
        GameUtils.TryReadDic(eventData.Parameters, (byte)ParameterCode.Id2, out playerId);
        GameUtils.TryReadDic(eventData.Parameters, (byte)ParameterCode.Kind, out characterId);
        string playerName;
        GameUtils.TryReadDic(eventData.Parameters, (byte)ParameterCode.Name, out playerName);
        string factionName;
        GameUtils.TryReadDic(eventData.Parameters, (byte)ParameterCode.Name2, out factionName);
        IList list;
        GameUtils.TryReadDic(eventData.Parameters, (byte)ParameterCode.List, out list);

        Debug.LogFormat("好友_菜单" + cmId);
        Id = cmId;
        // The numeric id is turned into text for display, so 12345 becomes "12345".
        PlayerId = playerId.ToString();
        PlayerName = playerName;
        FactionName = factionName;
        ItemList.Clear();
        // Each element is unboxed as short. Values with no matching OperationMenuCode member are
        // skipped, so that code produces no entry.
        foreach (short item in list)
        {
            if (System.Enum.IsDefined(typeof(OperationMenuCode), item))
            {
                ItemViewModel vm = new ItemViewModel((OperationMenuCode)item);
                vm.ClickCommand = new DelegateCommand(() => {

                    OnClickMenu(vm);
                });
                ItemList.Add(vm);
            }
        }

        //根据物种ID查找模型表再获取头像信息
        ModelObject meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault((p) => p.Id == characterId).ModelMeta;
        Sprite = meta.IconPrefab;

        // The view opens only after every bound field and the menu list have been filled.
        View.Show(true);
    }

    private void OnClickMenu(ItemViewModel vm)
    {
        // The menu code is cast straight to OperationEventCode, so the operation sent is the one
        // with the same numeric value.
        NetworkFactory.SendOperationEvent((OperationEventCode)vm.MenuCode, new object[] { this.Id });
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


    //头像
    public string Sprite
    {
        get { return _sprite; }
        set { this.SetProperty(ref this._sprite, value, "Sprite"); }
    }

    //ID
    public string PlayerId
    {
        get { return _playerId; }
        set { this.SetProperty(ref this._playerId, value, "PlayerId"); }
    }

    //名称
    public string PlayerName
    {
        get { return _playerName; }
        set { this.SetProperty(ref this._playerName, value, "PlayerName"); }
    }

    //公会名称带出
    public string FactionName
    {
        get { return _factionName; }
        set { this.SetProperty(ref this._factionName, value, "FactionName"); }
    }



    /// <summary>
    /// One menu entry; MenuCode cannot change after construction.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private string _title;
        private ICommand _clickCommand;

        public readonly OperationMenuCode MenuCode;
        public ItemViewModel(OperationMenuCode item)
        {
            MenuCode = item;
            // The title is the enum member's name from ToString, not a separate display text.
            this.Title = MenuCode.ToString();
        }

        //点击事件
        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { this.SetProperty(ref this._clickCommand, value, "ClickCommand"); }
        }

        //菜单列表
        public string Title
        {
            get { return _title; }
            set { this.SetProperty(ref this._title, value, "Title"); }
        }
    }
}
