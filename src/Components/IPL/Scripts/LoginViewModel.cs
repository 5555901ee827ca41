/*
 * Drives the login panel. Awake stores the instance and creates the login and register commands,
 * and Start registers the binding source. Login posts the typed credentials to the API's token
 * endpoint and, on success, uses the returned bearer token to fetch the user record. Every error
 * is shown through TopMessageViewModel. The Loading indicator is turned on before the request and
 * off again on each path through the coroutines. OnLoginSuccess stores the token and profile in
 * PlayerPrefs and refreshes the home screen.
 */
using System.Collections;
using Doozy.Engine;
using Doozy.Engine.UI;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Components.IPL.Scripts
{
    public class LoginViewModel : BindableMonoBehaviour
    {
        public static LoginViewModel Instance;
        public int UserId { get; set; }

        public ICommand LoginCommand
        {
            get { return _loginCommand; }
            set { SetProperty(ref _loginCommand, value); }
        }

        public ICommand RegisterCommand
        {
            get { return _registerCommand; }
            set { SetProperty(ref _registerCommand, value); }
        }

        public InputField Username;
        public InputField Password;
        public GameObject Loading;

        private void Awake()
        {
            Instance = this;
            LoginCommand = new DelegateCommand(Login);
            RegisterCommand = new DelegateCommand(Register);
        }

        private void Start()
        {
            BindingHelper.AddSource("LoginViewModel", this);
        }

        /// <summary>
        /// Loading becomes visible before the coroutine starts. PostLogin or GetUserInfo hides it
        /// again.
        /// </summary>
        void Login()
        {
            GameLog.Info("login with {0}", Username.text);
            Loading.SetActive(true);
            StartCoroutine(PostLogin(Username.text, Password.text));
            return;
        }

        /// <summary>
        /// Sets a fixed UserId of 1, greets that account and hides the login view without any
        /// network call.
        /// </summary>
        public void LoginUser1()
        {
            var userName = "obtetra";
            UserId = 1;
            TopMessageViewModel.Show($"欢迎{userName}");
            UIView.HideView("GamePanel", "login", false);
        }

        /// <summary>
        /// Same as LoginUser1 but with a fixed UserId of 2.
        /// </summary>
        public void LoginUser2()
        {
            var userName = "ralrenor";
            UserId = 2;
            TopMessageViewModel.Show($"欢迎{userName}");
            UIView.HideView("GamePanel", "login", false);
        }

        private ICommand _loginCommand;
        private ICommand _registerCommand;

        static void Register()
        {
            TopMessageViewModel.Show("暂不支持新用户注册,请联系管理员要账号");
        }

        /// <summary>
        /// A stored Token preference stops the call early. Otherwise the post is sent with empty
        /// credentials.
        /// </summary>
        public void TestPost()
        {
            if (PlayerPrefs.HasKey("Token"))
            {
                Debug.LogFormat("已经登录了");
                return;
            }
            StartCoroutine(PostLogin("", ""));
        }
        
        /// <summary>
        /// Sends a form-encoded password-grant request. On failure it reports the error and hides
        /// Loading itself. On success it parses the token and waits for GetUserInfo, which hides
        /// Loading on its own paths.
        /// </summary>
        IEnumerator PostLogin(string username, string password)
        {
            WWWForm form = new WWWForm();
            form.AddField("grant_type", "password");
            form.AddField("username", username);
            form.AddField("password", password);
            form.AddField("client_id", "YOUR_CLIENT_ID");
            form.AddField("client_secret", "YOUR_CLIENT_SECRET");
            UnityWebRequest webRequest = UnityWebRequest.Post(GameManager.Settings.ApiServer + "/oauth/token", form);
            yield return webRequest.SendWebRequest();

            if (webRequest.isHttpError || webRequest.isNetworkError)
            {
                OnLoginFailed(webRequest.error);
                Loading.SetActive(false);
            }
            else
            {
                // JsonUtility maps JSON keys onto AuthToken's public fields by name, so those
                // fields must keep their snake_case names.
                var token = JsonUtility.FromJson<AuthToken>(webRequest.downloadHandler.text);
                yield return StartCoroutine(GetUserInfo(token));
            }
        }
        
        IEnumerator GetUserInfo(AuthToken at)
        {
            UnityWebRequest webRequestUser = UnityWebRequest.Get(GameManager.Settings.ApiServer + "/api/user");
            // The access token goes in a Bearer Authorization header, and Accept asks for a JSON
            // reply.
            webRequestUser.SetRequestHeader("Authorization","Bearer " + at.access_token);
            webRequestUser.SetRequestHeader("Accept","application/json");
            
            yield return webRequestUser.SendWebRequest();

            if (webRequestUser.isHttpError || webRequestUser.isNetworkError)
            {
                OnLoginFailed(webRequestUser.error);
            }
            else
            {
                UserInfo user = JsonUtility.FromJson<UserInfo>(webRequestUser.downloadHandler.text);
            }
            
            // Runs after both branches, so the indicator is cleared whether or not the user
            // request succeeded.
            Loading.SetActive(false);
        }

        /// <summary>
        /// Persists the token, id, nickname and avatar url in PlayerPrefs and then refreshes the
        /// home screen. This needs HomeMainViewModel.Instance to exist.
        /// </summary>
        public void OnLoginSuccess(string token, WechatObject userInfo)
        {
            PlayerPrefs.SetString("Token", token);
            PlayerPrefs.SetInt("UserId", userInfo.user_id);
            PlayerPrefs.SetString("Nickname", userInfo.nickname);
            PlayerPrefs.SetString("Headimgurl", userInfo.headimgurl);

            TopMessageViewModel.Show($"欢迎回来{userInfo.nickname}");
            HomeMainViewModel.Instance.RefreshHome();
        }
        
        void OnLoginFailed(string error)
        {
            TopMessageViewModel.Show(error);
        }
    }
    
    /// <summary>
    /// Holds the token response. Its field names match the JSON keys, and expires_in is kept as a
    /// string.
    /// </summary>
    public class AuthToken
    {
        public string token_type;
        public string expires_in;
        public string access_token;
        public string refresh_token;
    }
    
    /// <summary>
    /// Holds the user record returned by the user endpoint. Its fields are named after the JSON
    /// keys.
    /// </summary>
    public class UserInfo
    {
        public int id;
        public string name;
        public string email;
        public string email_verified_at;
        public string created_at;
        public string updated_at;
        public string nickname;
        public string headimgurl;
    }
}
