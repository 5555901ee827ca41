using System.Collections.Generic;
using Hope.Common.Code;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class 视图_用户登录 : BaseViewModel<视图_用户登录>
{
    private AndroidJavaObject jo;

    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern bool _isWechatInstalled();

    [System.Runtime.InteropServices.DllImportAttribute("__Internal")]
    public static extern void _WechatLogin(string appid, string state);

    private bool _showWxButton = false;
    public bool ShowWxButton { get => _showWxButton; set => SetProperty(ref _showWxButton, value); }
    
    private string _username;
    public string Username { get => _username; set => SetProperty(ref _username, value); }
    
    private string _password;
    public string Password { get => _password; set => SetProperty(ref _password, value); }
    
    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
        ShowWxButton = false;
        ShowWxButton = true;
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

    public static void Show()
    {
        Instance.View.Show();
    }

    public void 点击账号登录按钮()
    {
        Debug.LogFormat("开始登录了 {0}", Username);
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("username", Username);
        dict.Add("password", Password);
        StartCoroutine(NetworkFactory.SendHttpPost("login", "登录失败,请检查用户名和密码",
            dict, (str) =>
            {
                var ret = JsonConvert.DeserializeObject<NetworkFactory.DiscuzLoginResponse>(str);
                BaseViewModel<视图_主页默认界面>.Instance.OnUserLoginSuccess(ret);
                View.Hide();
            }));
    }
    
    public void 点击微信登录按钮()
    {
        Debug.LogFormat("点击了微信登录");
#if UNITY_ANDROID
        jo = new AndroidJavaObject("com.dalravan.game.pay.LoginMainActivity");
        using (jo)
            jo.Call("WeixinLogin");
#elif UNITY_IPHONE
        SendIOSWxLogin();
#endif
    }

    public void 点击注册按钮()
    {
        BaseViewModel<视图_用户登录>.Instance.View.Hide();
        视图_用户注册.Show();
    }

    public void SendIOSWxLogin()
    {
        var code = 0;
        string appID = "YOUR_WECHAT_APP_ID";
        string state = "123";
        if (code == 0)
        {
            _WechatLogin(appID, state);
        }
    }
}
