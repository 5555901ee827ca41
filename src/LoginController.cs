/*
 * Starts login through an Android Java object, and OnAgreeLogin takes the returned code. PostLogin
 * sends that code to the API server and, on success, hides the login view, passes the parsed
 * response to the main view and raises OnLoginSuccess.
 */
using System;
using System.Collections;
using Hope.Common.Code;
using Hope.Common.Meta;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class LoginController : MonoBehaviour
{
	public static LoginController Instance;

	public static event Action OnLoginSuccess;

	private void Awake()
	{
		Instance = this;
	}

	private AndroidJavaObject jo;

	public void AndroidLogin()
	{
		// The Java object is disposed as soon as the using block ends, right after WeixinLogin is
		// called.
		using (jo = new AndroidJavaObject("com.dalravan.game.pay.LoginMainActivity"))
		{ 
			jo.Call("WeixinLogin");
		}
		
	}

	public void OnAgreeLogin(string code)
	{
		Debug.Log("login code received");
		StartCoroutine(PostLogin(code));
	}

	IEnumerator PostLogin(string code)
	{
		UnityWebRequest webRequest = UnityWebRequest.Get(GameManager.Settings.ApiServer + "/oauth/wechat/app/user?code=" + code);
		yield return webRequest.SendWebRequest();
		// The callback parses the response text as DiscuzLoginResponse; the other string is the
		// message passed for failure.
		NetworkFactory.PostRequest(webRequest, "微信登录失败", str =>
		{
			BaseViewModel<视图_用户登录>.Instance.View.Hide(true);
			
			var response = JsonConvert.DeserializeObject<NetworkFactory.DiscuzLoginResponse>(str);
			
			BaseViewModel<视图_主页默认界面>.Instance.OnUserLoginSuccess(response);
			OnLoginSuccess?.Invoke();
		});
	}
	
	public void LoginCallBack(string msg)
	{
		Debug.LogFormat("ios login call back : " + msg);
	}

}
