/*
 * Shows a per-player menu when the server sends 队伍_打开菜单. The handler copies the player's fields,
 * builds one ItemViewModel for each received code that OperationMenuCode defines, sets the icon
 * from the model meta table and then shows the view. Clicking a row sends that code to the server
 * together with the stored player id and hides the view.
 */
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Linq;

public class 视图_队员详情 : BaseViewModel<视图_队员详情>
{
    public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();

    public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }
    public string PlayerId { get => _playerId; set => SetProperty(ref _playerId, value); }
    public string PlayerName { get => _playerName; set => SetProperty(ref _playerName, value); }
    public string FactionName { get => _factionName; set => SetProperty(ref _factionName, value); }

    string _sprite;
    /// <summary>
    /// The player id from the last menu event; OnClickMenu sends it with whichever option is
    /// clicked.
    /// </summary>
    ObjectId Id;

    string _playerId;
    string _playerName;

    /// <summary>
    /// Shown until the first menu event replaces it.
    /// </summary>
    string _factionName = "无";
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.队伍_打开菜单, OnOpenPlayerMenuEvent);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.队伍_打开菜单, OnOpenPlayerMenuEvent);
    }

    void OnOpenPlayerMenuEvent(ExitGames.Client.Photon.EventData eventData)
    {
        UnityEngine.Debug.LogFormat("OnOpenPlayerMenuEvent");
        // Parameters are 1 id, 2 numeric player id, 3 model id, 4 name, 5 faction and 6 the list
        // of offered menu codes.
        GameUtils.TryReadDic<ObjectId>(eventData.Parameters, 1, out var id);
        GameUtils.TryReadDic<int>(eventData.Parameters, 2, out var playerId);
        GameUtils.TryReadDic<short>(eventData.Parameters, 3, out var modelId);
        GameUtils.TryReadDic<string>(eventData.Parameters, 4, out var name);
        GameUtils.TryReadDic<string>(eventData.Parameters, 5, out var faction);
        GameUtils.TryReadDic<IList>(eventData.Parameters, 6, out var dic);
        Id = id;
        PlayerId = playerId.ToString();
        PlayerName = name;
        FactionName = faction;
        ItemList.Clear();
        // Each element is unboxed as short, and codes not defined in OperationMenuCode are
        // dropped, so the menu shows only the options the client knows.
        foreach(short item in dic)
        {
            if (System.Enum.IsDefined(typeof(OperationMenuCode), item))
            {
                var vm = new ItemViewModel((OperationMenuCode)item);
                // A new vm is declared on each pass, so each lambda captures its own row and sends
                // that row's code.
                vm.ClickCommand = new DelegateCommand(() => OnClickMenu(vm));
                ItemList.Add(vm);
            }
               
        }
        // The icon comes from the first model meta row whose Id equals the event's model id.
        var modelObj = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
        Sprite = modelObj.IconPrefab;
        View.Show();
    }

    private void OnClickMenu(ItemViewModel vm)
    {
        // The menu code's numeric value is reused as the operation code, so each OperationMenuCode
        // value must match the OperationEventCode value it should send.
        NetworkFactory.SendOperationEvent((OperationEventCode)vm.MenuCode, new object[] { Id });
        View.Hide();
    }

    protected override void OnStart()
    {
        
    }

    protected override void OnShowStart() { }

    protected override void OnShowFinished() { }

    protected override void OnHideStart() { }

    protected override void OnHideFinished() { }

    public class ItemViewModel : BindableObject
    {
        private string _title;

        public readonly OperationMenuCode MenuCode;
        public ItemViewModel(OperationMenuCode item)
        {
            MenuCode = item;
            // The title is the enum member's name, so renaming a menu code changes the text shown.
            Title = MenuCode.ToString();
        }
        ICommand _clickCommand;

        public ICommand ClickCommand { get => _clickCommand; set => SetProperty(ref _clickCommand, value); }
        public string Title { get => _title; set => SetProperty(ref _title, value); }
    }

}
