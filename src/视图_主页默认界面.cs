/*
 * Drives the home screen. Showing it drops any network connection, then refreshes login status
 * from GameManager and PlayerPrefs, and opens the login view when no user id is set. After a login
 * succeeds, the user id and token are stored, the profile is fetched from the API server, and the
 * nickname, avatar URL and game-manager flag are saved. EnterGame connects to the selected server
 * and locks the enter button until a non-Connect status or a response error unlocks it. A long
 * press toggles admin mode, which is saved in PlayerPrefs and allowed only for game managers.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PlayerPrefs = UnityEngine.PlayerPrefs;

public class 视图_主页默认界面 : BaseViewModel<视图_主页默认界面>
{
    private bool _isLogin;
    public Button EnterGameButton;
    /// <summary>
    /// Makes sure the first-load event fires only once for this instance, however often the status
    /// is refreshed.
    /// </summary>
    private bool _firstLoad;


    public bool IsLogin
    {
        get { return _isLogin; }
        set { SetProperty(ref _isLogin, value); }
    }

    public void OnLongClick()
    {
        // Non-managers cannot change admin mode at all.
        if (!GameManager.IsGameManager)
        {
            return;
        }

        if (AdminModel)
        {
            AdminModel = false;
            // Saved as 0 or 1 so that OnStart can restore the setting on the next launch.
            UnityEngine.PlayerPrefs.SetInt("AdminModel", 0);
        }
        else
        {
            AdminModel = true;
            UnityEngine.PlayerPrefs.SetInt("AdminModel", 1);

        }
    }

    public string ErrorText;

    private bool _showError;
    private bool _adminModel;

    public bool ShowError
    {
        get { return _showError; }
        set { SetProperty(ref _showError, value); }
    }

    public bool AdminModel
    {
        get { return _adminModel; }
        set { SetProperty(ref _adminModel, value); }
    }

    private int _userId;
    public int UserId
    {
        get { return _userId; }
        set { this.SetProperty(ref _userId, value); }
    }

    private string _nickName;
    public string NickName
    {
        get { return _nickName; }
        set { this.SetProperty(ref _nickName, value); }
    }

    private string _enterText;
    public string EnterText
    {
        get { return _enterText; }
        set { this.SetProperty(ref _enterText, value); }
    }

    private string _serverName;
    public string ServerName
    {
        get { return _serverName; }
        set { this.SetProperty(ref _serverName, value); }
    }

    protected override void OnStart()
    {
        // A stored 0, or no value, means off. Any other value turns admin mode on.
        if (UnityEngine.PlayerPrefs.GetInt("AdminModel", 0) == 0)
        {
            AdminModel = false;
        }
        else
        {
            AdminModel = true;
        }
    }

    protected override void OnShowStart()
    {
        // 断开连接
        NetworkFactory.Instance.Disconnect();
        // The view first disconnects and then refreshes, so the screen always starts from a
        // disconnected state.
        ShowError = false;
        RefreshUserStatus();
    }
    protected override void OnShowFinished() { }

    protected override void OnHideStart() { }
    protected override void OnHideFinished() { }

    private void OnEnable()
    {
        LoginController.OnLoginSuccess += OnLoginSuccess;

        NetworkFactory.OnNetworkStatusChanged += OnNetworkStatusChanged;

    }

    private void OnLoginSuccess()
    {
        RefreshUserStatus();

    }

    private void OnDisable()
    {
        LoginController.OnLoginSuccess -= OnLoginSuccess;
        NetworkFactory.OnNetworkStatusChanged -= OnNetworkStatusChanged;
    }

    void RefreshUserStatus()
    {
        // 服务器名字
        if (视图_服务器列表.SelectedServer != null)
        {
            ServerName = 视图_服务器列表.SelectedServer.name;
        }
        else
        {
            ServerName = "请选择服务器";
        }

        EnterText = "进入\n游戏";
        NickName = UnityEngine.PlayerPrefs.GetString("Nickname", "");
        // A saved last server name replaces the displayed name. It changes only ServerName;
        // EnterGame still connects to SelectedServer.
        var lastServerName = PlayerPrefs.GetString("LastServerName");
        if (!string.IsNullOrEmpty(lastServerName))
        {
            ServerName = lastServerName;
        }

        // A positive GameManager.UserId counts as logged in. Zero or a negative id opens the login
        // view.
        if (GameManager.UserId > 0)
        {
            IsLogin = true;
            UserId = GameManager.UserId;
        }
        else
        {
            IsLogin = false;
            // 显示登录界面
            视图_用户登录.Show();
        }

        if (!_firstLoad)
        {
            _firstLoad = true;
            // Sent through the Doozy event system on the first refresh only.
            Doozy.Engine.GameEventMessage.SendEvent("主页默认界面首加载");
        }

    }

    public void OnUserLoginSuccess(NetworkFactory.DiscuzLoginResponse response)
    {
        Debug.LogFormat("登录成功，你的ID是 " + response.data.id);
        // The response id is converted to an int and stored next to the access token.
        UnityEngine.PlayerPrefs.SetInt("UserId", System.Convert.ToInt32(response.data.id));
        UnityEngine.PlayerPrefs.SetString("Token", response.data.attributes.access_token);
        RefreshUserStatus();

        StartCoroutine(GetUserInfo(response.data.attributes.access_token));
    }

    IEnumerator GetUserInfo(string access_token)
    {
        // The profile request sends the access token as a Bearer Authorization header and asks for
        // JSON.
        UnityWebRequest webRequestUser = UnityWebRequest.Get(GameManager.Settings.ApiServer + "/userwechat");
        webRequestUser.SetRequestHeader("Authorization", "Bearer " + access_token);
        webRequestUser.SetRequestHeader("Accept", "application/json");
        yield return webRequestUser.SendWebRequest();

        // The callback parses the response text into a DiscuzUser, stores its fields, and
        // refreshes the screen so the new nickname appears.
        NetworkFactory.PostRequest(webRequestUser, "读取用户信息失败", str =>
        {

            var response = Photon.MmoDemo.Server.Tools.WebModelConverter.ConvertToSingle<DiscuzUser>(str);
            Components.IPL.Scripts.TopMessageViewModel.Show("欢迎回来:" + response.username);
            UnityEngine.PlayerPrefs.SetString("Nickname", response.username);
            UnityEngine.PlayerPrefs.SetString("Headimgurl", response.avatarUrl);
            // The bool is stored as 1 or 0 because PlayerPrefs has no bool type.
            UnityEngine.PlayerPrefs.SetInt("GameManager", response.game_manager ? 1 : 0);
            RefreshUserStatus();
        });
    }

    public void EnterGame()
    {
        if (视图_服务器列表.SelectedServer == null)
        {
            Components.IPL.Scripts.TopMessageViewModel.Show("请选择服务器");
            return;
        }

        // 连接服务器
        NetworkFactory.Instance.Connect(视图_服务器列表.SelectedServer.url);
        EnterText = "请稍后";
        // The button stays locked until OnNetworkStatusChanged reports a non-Connect status or
        // OnResponseError runs.
        EnterGameButton.interactable = false;
    }

    public void EnterTestServer(string url)
    {
        // 连接服务器
        NetworkFactory.Instance.Connect(url);
    }

    public void OnNetworkStatusChanged(StatusCode code)
    {
        // A successful connect leaves the button locked and the text at 请稍后. Any other status code
        // unlocks it so the player can try again.
        if (code == StatusCode.Connect)
        {
            Debug.LogFormat("连接成功");
            return;
        }
        else
        {
            Debug.LogFormat("连接失败");

            EnterText = "进入\n游戏";
            
            EnterGameButton.interactable = true;

        }
    }

    public void OnResponseError()
    {
        EnterText = "进入\n游戏";
        EnterGameButton.interactable = true;
        // Restores the enter button and then drops the connection, so a failed response returns
        // the player to the ready state.
        NetworkFactory.Instance.Disconnect();
    }

    public void 退出登录()
    {
        // Clears the stored user id, then refreshes the screen.
        PlayerPrefs.SetInt("UserId", 0);

        IsLogin = false;
        RefreshUserStatus();
        Components.IPL.Scripts.TopMessageViewModel.Show("成功退出");

    }

    public void 微信登录按钮()
    {
    }

    public void RestartGame()
    {
        NetworkFactory.Instance.Disconnect();
        // Disconnects first, then reloads the scene at build index 0.
        SceneManager.LoadSceneAsync(0);
    }

    public void 退出游戏()
    {
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }
}
