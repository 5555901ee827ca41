/*
 * A server picker fetches the server list and the signed-in account's players over HTTP, groups
 * the servers into selectable categories, and stores the chosen server in the static
 * SelectedServer. LoadServers fills ServersList and builds one item per listed server and one
 * category per distinct server category. It then preselects the last item without leaving the
 * screen. LoadMyPlayers fills players, rebuilds the items under "已有角色" and selects the server of
 * the most recently updated player, which also sends the Back event. Items show player details
 * only for players already loaded when the item is built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using Photon.MmoDemo.Server.Tools;

public class 视图_服务器列表 : BaseViewModel<视图_服务器列表>
{
    public string Error;

    /// <summary>
    /// Clears the list first so the two fixed categories lead it, ahead of the server categories
    /// LoadServers appends later.
    /// </summary>
    protected override void OnStart()
    {
        CategoryModelList.Clear();
        AddCategory("已有角色");
        AddCategory("推荐登录");
    }

    protected override void OnShowStart()
    {
        // For non-managers, "管理员专用" entries are stripped from both lists on every show. ToArray
        // takes a snapshot so that removing entries does not disturb the loop.
        if (!GameManager.IsGameManager)
        {
            foreach (var c in CategoryModelList.ToArray())
            {
                if (c.CategoryName == "管理员专用")
                {
                    CategoryModelList.Remove(c);
                }
            }

            foreach (var e in ViewModelList.ToArray())
            {
                if (e.ServerObject.category == "管理员专用")
                {
                    ViewModelList.Remove(e);
                }
            }
        }

        if (_selectedCategory != null)
        {
            OnClickCategory(_selectedCategory);
        }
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

    /// <summary>
    /// A name already present is skipped, so a server category with the same name as a fixed one
    /// adds no second button. The command captures vm, so each button selects its own category.
    /// </summary>
    private void AddCategory(string categoryName)
    {
        var find = CategoryModelList.FirstOrDefault(p => p.CategoryName == categoryName);
        if (find != null)
        {
            return;
        }

        var vm = new CategoryViewModel(categoryName);
        vm.ClickCommand = new DelegateCommand(() => OnClickCategory(vm));
        CategoryModelList.Add(vm);
    }

    /// <summary>
    /// Servers with status -1 get no item. If several players share a server_id, only the first one
    /// in players is shown on the item.
    /// </summary>
    private void AddServer(ServerObject server)
    {
        if (server.status == -1)
        {
            return;
        }

        var vm = new ItemViewModel(server);
        vm.ClickCommand = new DelegateCommand(() => OnClickServer(vm));
        ViewModelList.Add(vm);

        var player = players.FirstOrDefault(p => p.server_id == vm.ServerId);
        if (player != null)
        {
            vm.SetupPlayer(player);
        }
    }

    private CategoryViewModel _selectedCategory;

    /// <summary>
    /// All Selected flags are cleared and then only cvm is set. The item list is then rebuilt from
    /// ServersList according to which category was clicked.
    /// </summary>
    private void OnClickCategory(CategoryViewModel cvm)
    {
        UnityEngine.Debug.LogFormat("你点击了{0}", cvm.CategoryName);
        foreach (var c in CategoryModelList)
        {
            c.Selected = false;
        }

        cvm.Selected = true;
        ViewModelList.Clear();
        var serverList = new List<ServerObject>();
        if (cvm.CategoryName == "推荐登录")
        {
            // Recommended servers are still filtered by category here, so even managers never see
            // "管理员专用" servers under this tab.
            serverList = ServersList.Where(p => p.recommend && p.category != "管理员专用").ToList();
        }
        else if (cvm.CategoryName == "已有角色")
        {
            // Servers follow the order of players, and Contains drops repeats. For example,
            // players on servers 3, 3 and 5 yield the items 3 and 5.
            foreach (var player in players)
            {
                var find = ServersList.FirstOrDefault(p => p.id == player.server_id);
                if (find != null)
                {
                    if ((GameManager.IsGameManager || find.category != "管理员专用") && !serverList.Contains(find))
                    {
                        serverList.Add(find);
                    }
                }
            } 
        }
        else
        {
            // Any other category matches on the exact category string.
            serverList = ServersList.Where(p => p.category == cvm.CategoryName).ToList();
        }

        foreach (var s in serverList)
        {
            AddServer(s);
        }
    }

    /// <summary>
    /// A null item is ignored, which covers LoadServers finding no items. Passing goBack false
    /// records the choice without sending the Back event.
    /// </summary>
    private void OnClickServer(ItemViewModel ivm, bool goBack = true)
    {
        if (ivm == null)
        {
            return;
        }

        SelectedServer = ivm.ServerObject;

        if (goBack)
        {
            Doozy.Engine.GameEventMessage.SendEvent(Doozy.Engine.SystemGameEvent.Back);
        }
    }

    public static ServerObject SelectedServer;
    public static List<ServerObject> ServersList = new List<ServerObject>();

    /// <summary>
    /// On an HTTP or network error nothing changes, and ServersList keeps its previous contents.
    /// </summary>
    public IEnumerator LoadServers()
    {
        var api = GameManager.Settings.ApiServer;
        var webRequest = UnityEngine.Networking.UnityWebRequest.Get(api + "/servers");
        yield return webRequest.SendWebRequest();
        if (!webRequest.isHttpError && !webRequest.isNetworkError)
        {
            ServersList = WebModelConverter.ConvertToList<ServerObject>(webRequest.downloadHandler.text);
            ViewModelList.Clear();
            var categoryList = new List<string>();
            foreach (var server in ServersList)
            {
                AddServer(server);
                // categoryList only tracks names seen in this pass. A status -1 server still adds
                // its category even though it gets no item.
                if (!categoryList.Contains(server.category))
                {
                    categoryList.Add(server.category);
                    AddCategory(server.category);
                }
            }

            // The last item in server order becomes the default selection.
            var last = ViewModelList.LastOrDefault();
            OnClickServer(last, false);
        }
    }

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<CategoryViewModel> CategoryModelList { get; set; } = new ObservableList<CategoryViewModel>();

    /// <summary>
    /// Server id, name and url are copied once in the constructor. The player fields are filled
    /// only by SetupPlayer.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public ServerObject ServerObject;

        private int _serverId;

        public int ServerId
        {
            get { return _serverId; }
            set { SetProperty(ref _serverId, value, "ServerId"); }
        }

        private string _serverName;

        public string ServerName
        {
            get { return _serverName; }
            set { SetProperty(ref _serverName, value, "ServerName"); }
        }

        private string _serverUrl;

        public string ServerUrl
        {
            get { return _serverUrl; }
            set { SetProperty(ref _serverUrl, value, "ServerUrl"); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
        }

        public ItemViewModel(ServerObject server)
        {
            ServerObject = server;
            ServerId = server.id;
            ServerName = server.name;
            ServerUrl = server.url;
        }

        public GamePlayerObject PlayerObject;
        public bool _hasPlayer;

        /// <summary>
        /// The icon comes from the character table entry whose Id equals character_id, using that
        /// entry's IconPrefab string.
        /// </summary>
        public void SetupPlayer(GamePlayerObject playerObject)
        {
            PlayerObject = playerObject;
            HasPlayer = true;
            PlayerName = playerObject.name;
            Level = playerObject.level;
            var character =
                Hope.Common.Meta.MetaTable<Hope.Common.Meta.Model.CharacterObject>.ItemList.FirstOrDefault(p =>
                    p.Id == playerObject.character_id);
            Sprite = character.ModelMeta.IconPrefab;

        }

        public bool HasPlayer
        {
            get { return _hasPlayer; }
            set { SetProperty(ref _hasPlayer, value, "HasPlayer"); }
        }

        private string _playerName;

        public string PlayerName
        {
            get { return _playerName; }
            set { SetProperty(ref _playerName, value, "PlayerName"); }
        }

        private int _level;

        public int Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value, "Level"); }
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value, "Sprite"); }
        }
    }

    /// <summary>
    /// Holds a category button's name, its click command and whether it is highlighted.
    /// </summary>
    public class CategoryViewModel : BindableObject
    {
        private string _categoryName;

        public string CategoryName
        {
            get { return _categoryName; }
            set { SetProperty(ref _categoryName, value, "CategoryName"); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
        }

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value, "Selected"); }
        }

        public CategoryViewModel(string categoryName)
        {
            CategoryName = categoryName;
        }
    }

    /// <summary>
    /// Starts out empty, so items built before LoadMyPlayers completes show no player.
    /// </summary>
    private List<GamePlayerObject> players = new List<GamePlayerObject>();

    /// <summary>
    /// Sends the stored token as a bearer header. On failure it only logs the error, and players
    /// keeps its old list.
    /// </summary>
    public IEnumerator LoadMyPlayers()
    {
        var tmpToken = GameManager.Token;
        var webRequest = UnityEngine.Networking.UnityWebRequest.Get(GameManager.Settings.ApiServer + "/players");
        webRequest.SetRequestHeader("Authorization", $"Bearer {tmpToken}");
        webRequest.SetRequestHeader("Accept", "application/json");
        yield return webRequest.SendWebRequest();
        if (webRequest.isHttpError || webRequest.isNetworkError)
        {
            UnityEngine.Debug.LogFormat("status={0},code={1}", webRequest.error, webRequest.responseCode);
        }
        else
        {
            players = WebModelConverter.ConvertToList<GamePlayerObject>(webRequest.downloadHandler.text);
            // A null conversion result becomes an empty list, so later lookups on players do not
            // throw.
            if (players == null)
            {
                players = new List<GamePlayerObject>();
            }
            var category = CategoryModelList.FirstOrDefault(p => p.CategoryName == "已有角色");
            OnClickCategory(category);
            // The newest player is chosen by updated_at. On ties the stable sort keeps the first
            // one in list order.
            var lastPlayer = players.OrderByDescending(p=>p.updated_at).FirstOrDefault();
            UnityEngine.Debug.LogFormat("lastPlayer is " + lastPlayer?.name);
            // The match compares object references. It succeeds because the OnClickCategory call
            // just above rebuilt the items from this same players list.
            var vm = ViewModelList.FirstOrDefault(p=>p.HasPlayer && p.PlayerObject == lastPlayer);
            if (vm != null)
            {
                OnClickServer(vm);
            }
        }
    }
}
