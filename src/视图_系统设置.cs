/*
 * Drives the system settings panel: it keeps a once-per-second clock string in step with server
 * time, maps the music and sound toggles and sliders onto two exposed audio-mixer parameters, and
 * offers debug and sharing actions. OnStart must run first: it starts the clock coroutine,
 * restores both on/off flags from PlayerPrefs, centres every slider and applies the initial
 * volumes. Only then does it subscribe OnPropertyChanged, which from that point routes slider and
 * toggle changes to SetMusicVolume or SetSoundVolume. Listeners for forced logout and server time
 * are attached only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using MEC;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
public class 视图_系统设置 : BaseViewModel<视图_系统设置>
{
    /// <summary>
    /// Clock value behind RemainString. It starts at local time, is replaced whenever the
    /// server-time event arrives, and CountDown advances it between updates.
    /// </summary>
    DateTime _dt = DateTime.Now;
    public string ShareTitle;
    public string ShareDesc;
    /// <summary>
    /// Range ends for the music and sound sliders; they are not assigned in this class. OnStart
    /// copies them into the bound Min/Max properties, and the volume setters treat any value at or
    /// below the minimum as off.
    /// </summary>
    public float 最大音乐;
    public float 最小音乐;
    public float 最大音效;
    public float 最小音效;
    private static AndroidJavaObject jo;

    #region Dll
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern bool _isWechatInstalled();
    [System.Runtime.InteropServices.DllImport("__Internal")]
    public static extern void _WechatShare(string url, string title, string desc, int type);
    [System.Runtime.InteropServices.DllImport("__Internal")]
    public static extern void _WechatShareImage(string url, int type);
    #endregion

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so server pushes reach this view only
    /// while it is enabled. The two lists must stay symmetric.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.强制离线, On强制离线);
        NetworkFactory.AddSubEventListener(SubEventCode.系统_服务器时间, On系统_服务器时间);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.强制离线, On强制离线);
        NetworkFactory.RemoveSubEventListener(SubEventCode.系统_服务器时间, On系统_服务器时间);
    }

    /// <summary>
    /// Parameter key 1 carries the server time. Overwriting _dt re-syncs the clock that CountDown
    /// keeps ticking.
    /// </summary>
    void On系统_服务器时间(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out DateTime dt);
        _dt = dt;
    }
    void On强制离线(EventData response)
    {
        NetworkFactory.Instance.Disconnect();
    }
    /// <summary>
    /// Tells the server about the stuck state, then starts reloading the level scene named in
    /// GameManager.Settings through Addressables without waiting for the load.
    /// </summary>
    public void 解决卡机()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.解决卡机);
        Addressables.LoadSceneAsync(GameManager.Settings.LevelSceneName);
    }

    /// <summary>
    /// StopReconnect is set on the network-error view before the server is asked to break the
    /// connection, so the flag is already in place when the disconnect arrives.
    /// </summary>
    public void 测试断开()
    {
        视图_网络异常.Instance.StopReconnect = true;
        NetworkFactory.SendOperationEvent(OperationEventCode.客户端发送测试断开BUG);
    }

    public void 测试充值()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.客户端发送调试客户端充值, 100000);
    }

    /// <summary>
    /// Builds an invite link whose code query parameter is the current UserId. It then calls the
    /// Android activity's share method with that link, the ShareTitle and ShareDesc fields and a
    /// trailing 0. The Java object is disposed when the using block ends.
    /// </summary>
    public void 微信分享网页()
    {
        Debug.LogFormat("---" + GameManager.UserId);
        var url = $"http://www.game-share.example/pages/site/partner-invite?code={GameManager.UserId}";
        using (jo = new AndroidJavaObject("com.dalravan.game.pay.LoginMainActivity"))
        {
            jo.Call("WeixinShare", url, ShareTitle, ShareDesc, 0);
        }
    }
    public void 微信分享图片(string path, int scene)
    {
        Debug.LogFormat("---微信分享图片");
        using (jo = new AndroidJavaObject("com.dalravan.game.pay.LoginMainActivity"))
        {
            jo.Call("WeixinShareImage", path, scene);
        }
    }

    #region 属性绑定
    public string RemainString
    {
        get => _remainString;
        set => this.SetProperty(ref _remainString, value);
    }

    public bool EnableMusic
    {
        get => _enableMusic;
        set => this.SetProperty(ref _enableMusic, value);
    }
    public float MusicBar
    {
        get => _musicBar;
        set => this.SetProperty(ref _musicBar, value);
    }

    public float MusicMin
    {
        get => _musicMin;
        set => this.SetProperty(ref _musicMin, value);
    }

    public float MusicMax
    {
        get => _musicMax;
        set => this.SetProperty(ref _musicMax, value);
    }

    public ICommand ClickMusicCommand
    {
        get => _clickMusicCommand;
        set => this.SetProperty(ref _clickMusicCommand, value);
    }
    public bool EnableSound
    {
        get => _enableSound;
        set => this.SetProperty(ref _enableSound, value);
    }
    public float SoundBar
    {
        get => _soundBar;
        set => this.SetProperty(ref _soundBar, value);
    }

    public float SoundMin
    {
        get => _soundMin;
        set => this.SetProperty(ref _soundMin, value);
    }

    public float SoundMax
    {
        get => _soundMax;
        set => this.SetProperty(ref _soundMax, value);
    }

    public ICommand ClickSoundCommand
    {
        get => _clickSoundCommand;
        set => this.SetProperty(ref _clickSoundCommand, value);
    }
    public float BrightnessBar
    {
        get => _brightnessBar;
        set => this.SetProperty(ref _brightnessBar, value);
    }

    public float BrightnessMin
    {
        get => _brightnessMin;
        set => this.SetProperty(ref _brightnessMin, value);
    }

    public float BrightnessMax
    {
        get => _brightnessMax;
        set => this.SetProperty(ref _brightnessMax, value);
    }

    public float MmoBar
    {
        get => _mmoBar;
        set => this.SetProperty(ref _mmoBar, value);
    }

    public float MmoMin
    {
        get => _mmoMin;
        set => this.SetProperty(ref _mmoMin, value);
    }

    public float MmoMax
    {
        get => _mmoMax;
        set => this.SetProperty(ref _mmoMax, value);
    }

    public bool AdminModel => GameManager.AdminModel;
    #endregion

    private string _remainString;
    private bool _enableMusic;
    private float _musicBar;
    private float _musicMin;
    private float _musicMax;
    private ICommand _clickMusicCommand;
    private bool _enableSound;
    private float _soundBar;
    private float _soundMin;
    private float _soundMax;
    private ICommand _clickSoundCommand;
    private float _brightnessBar;
    private float _brightnessMin;
    private float _brightnessMax;
    private float _mmoBar;
    private float _mmoMin;
    private float _mmoMax;

    /// <summary>
    /// Endless MEC coroutine, run in the FixedUpdate segment by OnStart. Each pass waits one
    /// second, adds one second to _dt and republishes the text, so the display keeps moving between
    /// server updates.
    /// </summary>
    IEnumerator<float> CountDown()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1);
            _dt = _dt.AddSeconds(1);
            // Prints a four-digit year, two-digit month and day with Chinese date characters, then
            // 24-hour time. The colons are escaped so they print literally rather than as the
            // culture's time separator.
            RemainString = _dt.ToString(@"yyyy年MM月dd日HH\:mm\:ss");
        }
    }

    protected override void OnStart()
    {

        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
        // A missing key defaults to 1, so a fresh install starts with sound and music enabled.
        if (PlayerPrefs.GetInt("SoundStatus", 1) == 1)
        {
            EnableSound = true;
        }
        else
        {
            EnableSound = false;
        }

        if (PlayerPrefs.GetInt("MusicStatus", 1) == 1)
        {
            EnableMusic = true;
        }
        else
        {
            EnableMusic = false;
        }

        MusicMin = 最小音乐;
        MusicMax = 最大音乐;
        // The slider starts at the midpoint; for example, min -40 and max 0 give -40 + 40/2 = -20.
        // If min equals max, the midpoint equals min and SetMusicVolume treats it as off.
        MusicBar = 最小音乐 + (最大音乐 - 最小音乐) / 2;
        SetMusicVolume(MusicBar);

        SoundMin = 最小音效;
        SoundMax = 最大音效;
        SoundBar = 最小音效 + (最大音效 - 最小音效) / 2;
        SetSoundVolume(SoundBar);

        BrightnessMin = 0;
        BrightnessMax = 1;
        BrightnessBar = 0.5f;

        MmoMin = 0;
        MmoMax = 1;
        MmoBar = 0.5f;

        // Subscribing last keeps the initial assignments above from re-entering the handler. From
        // here on, every toggle or slider change goes through OnPropertyChanged.
        PropertyChanged += OnPropertyChanged;
        ClickMusicCommand = new DelegateCommand(OnClickMusic);
        ClickSoundCommand = new DelegateCommand(OnClickSound);

    }

    /// <summary>
    /// Flips EnableSound and stores the new state under the SoundStatus key that OnStart reads. The
    /// mixer changes indirectly, because OnPropertyChanged maps EnableSound to ToggleSound.
    /// </summary>
    void OnClickSound()
    {
        if (EnableSound)
        {
            EnableSound = false;
            PlayerPrefs.SetInt("SoundStatus", 0);
        }
        else
        {
            EnableSound = true;
            PlayerPrefs.SetInt("SoundStatus", 1);
        }
    }

    void OnClickMusic()
    {
        if (EnableMusic)
        {
            EnableMusic = false;
            PlayerPrefs.SetInt("MusicStatus", 0);
        }
        else
        {
            EnableMusic = true;
            PlayerPrefs.SetInt("MusicStatus", 1);
        }
    }

    /// <summary>
    /// arg1 is the sender and is cast back to this view type. Each branch matches one property
    /// name; brightness and Mmo changes are only logged.
    /// </summary>
    void OnPropertyChanged(object arg1, string propertyName)
    {
        var x = (视图_系统设置)arg1;
        if (propertyName == nameof(MusicBar))
        {
            Debug.LogFormat("{0} change to {1}", propertyName, x.MusicBar);
            SetMusicVolume(x.MusicBar);
        }
        else if (propertyName == nameof(SoundBar))
        {
            Debug.LogFormat("{0} change to {1}", propertyName, x.SoundBar);
            SetSoundVolume(x.SoundBar);
        }
        else if (propertyName == nameof(BrightnessBar))
        {
            Debug.LogFormat("{0} change to {1}", propertyName, x.BrightnessBar);
        }
        else if (propertyName == nameof(MmoBar))
        {
            Debug.LogFormat("{0} change to {1}", propertyName, x.MmoBar);
        }
        else if (propertyName == nameof(EnableMusic))
        {
            ToggleMusic(x.EnableMusic);
        }
        else if (propertyName == nameof(EnableSound))
        {
            ToggleSound(x.EnableSound);
        }
    }

    /// <summary>
    /// Applies a slider value to the "音乐" mixer parameter. A disabled toggle, or a value at or
    /// below 最小音乐, replaces it with -100. For example, with a minimum of -40, a value of -40 sends
    /// -100 while -39 is sent as is; nothing is sent when AudioManager has no instance.
    /// </summary>
    void SetMusicVolume(float v)
    {
        if (EnableMusic == false) v = -100;
        if (v <= 最小音乐) v = -100;
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.audioMixer.SetFloat("音乐", v);
        }
    }

    void SetSoundVolume(float v)
    {
        if (EnableSound == false) v = -100;
        if (v <= 最小音效) v = -100;
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.audioMixer.SetFloat("音效", v);
        }

    }

    /// <summary>
    /// Re-applies the current MusicBar. SetMusicVolume reads EnableMusic, which already holds the
    /// new state, to choose between the slider value and -100.
    /// </summary>
    void ToggleMusic(bool result)
    {
        SetMusicVolume(MusicBar);
    }

    void ToggleSound(bool result)
    {
        SetSoundVolume(SoundBar);
    }

    /// <summary>
    /// Each time the panel starts showing, the server is asked to unlock the map service.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.客户端解锁地图服务);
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

}
