/*
 * Drives a sign-up screen that registers by phone number and SMS code. Requesting a code posts to
 * sms/send and runs a once-per-second countdown that keeps PhoneCodeButton disabled. Submitting
 * posts Phone and PhoneCode to sms/verify and, on success, hands the parsed login response to the
 * 视图_主页默认界面 instance and hides this view; cancelling switches back to 视图_用户登录.
 */
using System.Collections;
using System.Collections.Generic;
using Components.IPL.Scripts;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using WaitForSeconds = UnityEngine.WaitForSeconds;

// ReSharper disable once CheckNamespace
public class 视图_用户注册 : BaseViewModel<视图_用户注册>
{
    public Button PhoneCodeButton;
    public Text PhoneCodeText;

    /// <summary>
    /// Seconds left before another code may be requested: 点击获取验证码 sets it to 60 and CountDown
    /// lowers it, so it stays between 0 and 60.
    /// </summary>
    private byte _remainSecond;

    private string _phone;
    public string Phone { get => _phone; set => SetProperty(ref _phone, value); }
    
    private string _password;
    public string Password { get => _password; set => SetProperty(ref _password, value); }
    
    private string _password2;
    public string Password2 { get => _password2; set => SetProperty(ref _password2, value); }
    
    private string _phoneCode;
    public string PhoneCode { get => _phoneCode; set => SetProperty(ref _phoneCode, value); }
    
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

    public static void Show()
    {
        Instance.View.Show();
    }

    public void 点击取消按钮()
    {
        视图_用户登录.Show();
        Instance.View.Hide();
    }

    public void 点击注册按钮()
    {
        Debug.LogFormat("Application.platform" + Application.platform);
        Debug.LogFormat("开始注册登录了:{0},{1}", Phone, PhoneCode);
        var dict = new Dictionary<string, string>();
        dict.Add("mobile", Phone);
        dict.Add("code",PhoneCode);
        // The one sms/verify call both registers and logs in, with register fixed to 1 and type
        // fixed to login.
        dict.Add("register", "1");
        dict.Add("type", "login");//type	表示是登陆还是注册
        // 模仿 Discuz 的注册源格式，自动加上手机类型
        dict.Add("register_reason", "APP注册_" + Application.platform);//register_reason	否	string	表示注册来源
        StartCoroutine(NetworkFactory.SendHttpPost("sms/verify", "注册失败",
            dict, (str) =>
            {
                // The reply text is parsed as a DiscuzLoginResponse and passed to the home view
                // model before this view hides.
                var ret = JsonConvert.DeserializeObject<NetworkFactory.DiscuzLoginResponse>(str);
                Debug.LogFormat("注册登录成功，你的ID是 " + ret.data.id);
                BaseViewModel<视图_主页默认界面>.Instance.OnUserLoginSuccess(ret);
                View.Hide();
            }));
    }

    public void 点击获取验证码()
    {
        Debug.LogFormat("获取验证码");
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("mobile", Phone);
        dict.Add("type", "login");
        // The countdown and the success message start before the sms/send request goes out, and
        // the callback is empty, so nothing here reacts to the reply.
        _remainSecond = 60;
        StartCoroutine(CountDown());
        TopMessageViewModel.Show("验证码发送成功，请查收");
        StartCoroutine(NetworkFactory.SendHttpPost("sms/send", "获取验证码失败",
            dict, (str) =>
            {
                return;
            }));
    }

    /// <summary>
    /// Each run lowers the counter once and, unless it reached zero, waits a second and starts a
    /// new copy of itself. From 60 the text shows 59 down to 1, and the following tick re-enables
    /// the button.
    /// </summary>
    IEnumerator CountDown()
    {
        _remainSecond--;
        if (_remainSecond <= 0)
        {
            PhoneCodeButton.interactable = true;
            PhoneCodeText.text = "获取验证码";
        }
        else
        {
            PhoneCodeButton.interactable = false;
            PhoneCodeText.text = $"{_remainSecond}秒后重发";
            yield return new WaitForSeconds(1);
            StartCoroutine(CountDown());
        }
    }
}
