/*
 * Exposes the saved nickname as the bindable Username and handles logout. Logout clears the saved
 * login keys and sends the home graph to the node named 登录.
 */
using Components.IPL.Scripts;
using Peppermint.DataBinding;
using UnityEngine;

public class UserInfoViewModel : BindableMonoBehaviour
{
    public static UserInfoViewModel Instance;

    /// 用户名
    private string _username;
    public string Username
    {
        get { return _username; }
        set { SetProperty(ref _username, value); }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        BindingHelper.AddSource(nameof(UserInfoViewModel), this);
    }

    //开始数据获取并关联数据操作
    public void OnShow()
    {
        // GetString returns an empty string when no nickname has been saved.
        Username = PlayerPrefs.GetString("Nickname");
    }

    public void Logout()
    {
        if (GameManager.IsLogin)
        {
            // The message appears only while GameManager.IsLogin is true; the keys are cleared
            // either way.
            TopMessageViewModel.Show("当前账号已经退出了登录");
        }
        PlayerPrefs.DeleteKey("Token");
        PlayerPrefs.DeleteKey("UserId");
        HomeMainViewModel.Instance.Graph.GoToNodeByName("登录");
    }
    
}
