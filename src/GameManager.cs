/*
 * Keeps one persistent manager across scene loads and drives the login flow over the network. Once
 * connected, it sends an Auth operation with the stored user id, the token and the three version
 * numbers from Settings. A successful auth reply sends EnterGame, and a successful CreatePlayer
 * reply does the same. The EnterGame reply either loads the character creation scene or stores the
 * hero data and loads the level scene. Server events open UI graph nodes, show views or reset all
 * graphs. Login state is read from PlayerPrefs, while Settings is read but never assigned here, so
 * it has to be set before OnConnected or any scene query runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Doozy.Engine.UI;
using ExitGames.Client.Photon;
using MongoDB.Bson;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys itself, so this keeps
    /// pointing at the surviving manager.
    /// </summary>
    public static GameManager Instance;
    public static CharacterObject CharacterMeta;
    public static bool IsInCopy = false;
    public static GameSettings Settings;

    /// <summary>
    /// Any nonzero stored value counts as true, negatives included; a missing key reads as 0 and so
    /// gives false.
    /// </summary>
    public static bool AdminModel {
        get {
            if (PlayerPrefs.GetInt("AdminModel") == 0)
                return false;
            return true;
        }
    }

    public static LocalGameSettings LocalSettings;

    public static string LevelSceneName = "Level";
    public static string HomeSceneName = "HomeScene";
    public static string ConfigKey = "111111";

    /// <summary>
    /// A missing UserId reads as 0 and a missing Token as an empty string, so a fresh install is
    /// not logged in.
    /// </summary>
    public static bool IsLogin {
        get {
            if (UserId > 0 && !String.IsNullOrEmpty(Token))
                return true;
            return false;
        }
    }

    public static int UserId {
        get { return PlayerPrefs.GetInt("UserId"); }
    }

    public static string Token {
        get { return PlayerPrefs.GetString("Token"); }
    }

    /// <summary>
    /// Unlike AdminModel, only exactly 1 counts as true; OnEnterGame writes 1 or 0 from the
    /// server's flag.
    /// </summary>
    public static bool IsGameManager {
        get {
            if (PlayerPrefs.GetInt("GameManager") == 1)
                return true;
            return false;
        }
    }

    public static ModelObject ModelMeta;
    public static float MmoZOrder = 50;


    /// <summary>
    /// Inspector-assigned colors that GetCountryColor chooses between.
    /// </summary>
    public Color 魏国颜色;
    public Color 蜀国颜色;
    public Color 吴国颜色;
    public Color 群雄颜色;

    /// <summary>
    /// False only after a VersionInvalid auth reply; every other return code, failures included,
    /// sets it true. It stays false until the first reply arrives.
    /// </summary>
    public static bool VersionValid;

    private void Awake()
    {
        // Runs on every instance, including duplicates that are about to be destroyed.
        Application.targetFrameRate = 30;
        if (GameManager.Instance == null)
        {
            GameManager.Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    void Start()
    {
        // Registered in Start and removed in OnDestroy, so these handlers live as long as the
        // persistent instance.
        NetworkFactory.AddResponseListener(OperationCode.Auth, OnAuthResponse);
        NetworkFactory.AddResponseListener(OperationCode.EnterGame, this.OnEnterGame);
        NetworkFactory.AddResponseListener(OperationCode.CreatePlayer, this.OnCreatePlayerResponse);
        NetworkFactory.AddEventListener(EventCode.打开节点, this.OnOpenUiNode);
        NetworkFactory.AddSubEventListener(SubEventCode.客户端_Event_打开视图, Ui_打开视图);
        NetworkFactory.AddSubEventListener(SubEventCode.客户端_Event_界面_关闭全部, On界面_关闭全部);
    }

    private void OnDestroy()
    {
        NetworkFactory.RemoveResponseListener(OperationCode.Auth, OnAuthResponse);
        NetworkFactory.RemoveResponseListener(OperationCode.EnterGame, this.OnEnterGame);
        NetworkFactory.RemoveResponseListener(OperationCode.CreatePlayer, this.OnCreatePlayerResponse);
        NetworkFactory.RemoveEventListener(EventCode.打开节点, this.OnOpenUiNode);
        NetworkFactory.RemoveSubEventListener(SubEventCode.客户端_Event_打开视图, Ui_打开视图);
        NetworkFactory.RemoveSubEventListener(SubEventCode.客户端_Event_界面_关闭全部, On界面_关闭全部);
    }

    private void On界面_关闭全部(EventData response)
    {
        GraphNodeLoader.ResetAllGraph("");
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
    }

    public void StartEnterGame()
    {
    }

    public void OnConnected()
    {
        // Sends user id, token, app, client and asset version in that order; the reply reaches
        // OnAuthResponse through the listener added in Start.
        NetworkFactory.SendOperation(OperationCode.Auth,
            new object[]
                {
                    UserId, Token, Settings.AppVersion, Settings.ClientVersion, Settings.AssetVersion
                });
    }

    public void OnAuthResponse(OperationResponse response)
    {
        Debug.LogFormat("认证成功完成");
        // The version check comes first: on VersionInvalid only the update view is shown and no
        // other return code is examined.
        if (response.ReturnCode == ErrorCodes.VersionInvalid)
        {
            VersionValid = false;
            Debug.LogFormat("客户端版本过低");
            视图_客户端更新.Instance.Show();
        }
        else
        {
            VersionValid = true;
            if (response.ReturnCode == ErrorCodes.AuthInvalid)
            {
                Debug.LogFormat("身份验证失败");
                // 弹窗提示
                if (response.DebugMessage == "ban_user")
                {
                    // The "ban_user" message gets a fixed text; any other auth failure shows the
                    // server's message as sent.
                    Components.IPL.Scripts.TopMessageViewModel.Show("账号被禁用");
                }
                else
                {
                    Components.IPL.Scripts.TopMessageViewModel.Show(response.DebugMessage);
                }
                // Hands the failure back to the home view after the message is shown.
                视图_主页默认界面.Instance.OnResponseError();
            }
            else if (response.ReturnCode != ErrorCodes.OK)
            {
                // Unknown codes are only logged: no message is shown and EnterGame is not sent.
                Debug.LogFormat("认证失败,未知错误{0}", response.ReturnCode);
            }
            else
            {
                //玩家登录 ,认证完成
                Debug.LogFormat("身份验证成功");
                // 进入游戏
                EnterGame();
            }
        }
    }


    public void OnCreatePlayerResponse(OperationResponse resposne)
    {
        if (resposne.ReturnCode == ErrorCodes.OK)
            EnterGame();
        else
            Debug.LogFormat("... 创建失败 {0}", resposne.DebugMessage);
    }

    // 进入游戏
    public void EnterGame()
    {
        NetworkFactory.SendOperation(OperationCode.EnterGame);
    }

    public void OnEnterGame(OperationResponse response)
    {
        // The scene loads through Addressables in single mode, replacing the current scene,
        // activates on load, and uses priority 100.
        if (response.ReturnCode == ErrorCodes.AssetsReq)
        {
            Debug.LogFormat("还未创建角色,引导创建");
            // 还未创建角色,引导创建
            Addressables.LoadSceneAsync(Settings.CreateCharacterSceneName, LoadSceneMode.Single, true, 100);
        }
        else if (response.ReturnCode == ErrorCodes.OK)
        {
            // Parse response data
            response.Parameters.TryReadDic(1, out ObjectId heroId);
            // Keys 1 to 6 carry hero id, character type, name, player id, server id and the
            // manager flag. TryReadDic leaves the default when a key is missing or has another
            // type, so a missing field becomes 0, false or null instead of stopping the login.
            response.Parameters.TryReadDic(2, out byte characterTypeId);
            response.Parameters.TryReadDic(3, out string heroName);
            response.Parameters.TryReadDic(4, out int playerId);
            response.Parameters.TryReadDic(5, out int serverId);
            response.Parameters.TryReadDic(6, out bool isGameManager);
            PlayerPrefs.SetInt("GameManager", isGameManager ? 1 : 0);
            // FirstOrDefault yields null when no character type has this id.
            HeroManager.CharacterMeta = Hope.Common.Meta.MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterTypeId);
            HeroManager.Id = heroId;
            HeroManager.HeroName = heroName;
            HeroManager.PlayerId = playerId;
            HeroManager.ServerId = serverId;
            Debug.LogFormat("{0}以{1}身份进入游戏,ID={2}", HeroManager.HeroName,
                GameManager.IsGameManager ? "游戏管理员" : "玩家", HeroManager.PlayerId);
            // Loads the level only when it is not already active, so an EnterGame reply inside the
            // level keeps the current scene.
            if (SceneManager.GetActiveScene().name != GameManager.Settings.LevelSceneName)
            {
                Addressables.LoadSceneAsync(GameManager.Settings.LevelSceneName, LoadSceneMode.Single, true, 100);
            }
        }
        else
        {
            Components.IPL.Scripts.TopMessageViewModel.Show(response.DebugMessage);
            Debug.LogErrorFormat("进入游戏失败 : {0}", response.DebugMessage);
            视图_主页默认界面.Instance.OnResponseError();
        }
    }


    #region Query

    public void Logout()
    {
        NetworkFactory.SendOperation(OperationCode.Logout);
    }

    /// <summary>
    /// Compares against Settings.LevelSceneName, not the static LevelSceneName field of this class.
    /// </summary>
    public static bool IsInLevel {
        get { return SceneManager.GetActiveScene().name == Settings.LevelSceneName; }
    }
    #endregion

    public void GoHome()
    {
        // Only these two scene names disconnect and load build index 0; in any other scene the
        // call does nothing.
        if (SceneManager.GetActiveScene().name == "Level2" || SceneManager.GetActiveScene().name == "Level3")
        {
            NetworkFactory.Instance.Disconnect();
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0);
        }
    }

    private void OnOpenUiNode(EventData eventData)
    {
        eventData.Parameters.TryReadDic(1, out string graphName);
        eventData.Parameters.TryReadDic(2, out string nodeName);
        eventData.Parameters.TryReadDic(3, out Dictionary<byte, object> nodeParameters);
        Debug.LogFormat("will open graph {0},node {1}", graphName, nodeName);
        // Key 1 gives the graph name and key 2 the node name; a missing key leaves null.
        GraphNodeLoader.LoadNode(graphName, nodeName);
    }

    // 广播 客户端打开视图事件
    private void Ui_打开视图(EventData response)
    {
        response.Parameters.TryReadDic(1, out string graphName);
        response.Parameters.TryReadDic(2, out string nodeName);
        // Every view matching the category and name read from keys 1 and 2 is shown.
        var list = UIView.GetViews(graphName, nodeName);
        foreach (var view in list)
        {
            view.Show(true);
        }
    }

    /// <summary>
    /// Checks the four countries in turn; any other value falls back to 吴国颜色.
    /// </summary>
    public Color GetCountryColor(CountryTypeCode country)
    {
        if (country == CountryTypeCode.WuGuo)
        {
            return 吴国颜色;
        }
        if (country == CountryTypeCode.QunXiong)
        {
            return 群雄颜色;
        }
        if (country == CountryTypeCode.ShuGuo)
        {
            return 蜀国颜色;
        }
        if (country == CountryTypeCode.WeiGuo)
        {
            return 魏国颜色;
        }
        return 吴国颜色;
    }
}
