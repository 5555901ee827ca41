/*
 * Watches the network connection and drives a reconnect flow for this error view. OnStart starts a
 * coroutine on the FixedUpdate segment that checks NetworkFactory.StatusCode every half second. In
 * the "Level3" scene, once the level is ready and enough checks have passed, a lost connection
 * shows the view once and sets IsReconnect. While IsReconnect holds, each check retries the
 * selected server's URL until the status is Connect, and OnConnected then hides the view and
 * clears the flag. Setting StopReconnect ends the polling and makes any later status change load
 * the home scene.
 */
using System;
using System.Collections.Generic;
using Components.IPL.Scripts;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Timing = MEC.Timing;

public class 视图_网络异常 : BaseViewModel<视图_网络异常>
{
    /// <summary>
    /// Counts polling ticks since start or since the last 立即重连. The view only shows once this
    /// exceeds 2, that is from the third tick, about 1.5 seconds in.
    /// </summary>
    private byte _checkCount;
    public bool StopReconnect = false;
    private bool _isReconnect;

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled view leaves no handler on the static
        // event.
        NetworkFactory.OnNetworkStatusChanged += OnNetworkChanged;
    }

    private void OnDisable()
    {
        NetworkFactory.OnNetworkStatusChanged -= OnNetworkChanged;
    }

    void OnNetworkChanged(StatusCode code)
    {
        Debug.LogFormat("视图_网络异常 {0},{1}stop{2}", code,IsReconnect.ToString(),StopReconnect.ToString());

        // Without StopReconnect a status change is only logged; the polling coroutine handles
        // reconnecting.
        if (StopReconnect)
        {
            Debug.LogFormat("load home scene");
            Addressables.LoadSceneAsync(GameManager.Settings.HomeSceneName);
        }
    }

    public void 返回首页()
    {
        SceneManager.LoadSceneAsync(0);
    }

    /// <summary>
    /// Reconnect
    /// </summary>
    public void 立即重连()
    {
        IsReconnect = true;
        NetworkFactory.Instance.ReConnect();
        // Resetting the counter restarts the delay before the view can pop up again.
        _checkCount = 0;
    }

    protected override void OnStart()
    {
        Timing.RunCoroutine(CheckConnect(), MEC.Segment.FixedUpdate);
    }

    public void OnConnected()
    {
        // A connection made before the level is ready leaves the view and the retry flag as they
        // are.
        if (Level3_IPL.Instance.Ready==false) return;
        View.Hide(true);
        IsReconnect = false;
    }
    
    IEnumerator<float> CheckConnect()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(0.5f);
            // Checked right after the wait, so setting StopReconnect ends the loop within half a
            // second.
            if (StopReconnect) yield break;
            _checkCount++;
            if (NetworkFactory.StatusCode != StatusCode.Connect && GameManager.VersionValid)
            {
                //判断当前状态
                string name = SceneManager.GetActiveScene().name;
                switch (name)
                {
                    //登录状态
                    default:
                        break;
                    //游戏状态
                    case "Level3":
                        // The IsReconnect == false guard keeps the view from being shown again on
                        // every tick of the same outage.
                        if (Level3_IPL.Instance.Ready && IsReconnect == false)
                        {
                            if (_checkCount > 2)
                            {
                                IsReconnect = true;//只弹出一次
                                View.Show(true);    
                            }
                        }

                        break;
                }
            }
            switch (NetworkFactory.StatusCode)
            {
                case StatusCode.SecurityExceptionOnConnect:
                case StatusCode.ExceptionOnConnect:
                case StatusCode.Connect:
                case StatusCode.Disconnect:
                case StatusCode.Exception:
                case StatusCode.SendError:
                case StatusCode.ExceptionOnReceive:
                case StatusCode.TimeoutDisconnect:
                case StatusCode.DisconnectByServerTimeout:
                case StatusCode.DisconnectByServerUserLimit:
                case StatusCode.DisconnectByServerLogic:
                case StatusCode.DisconnectByServerReasonUnknown:
                case StatusCode.EncryptionEstablished:
                case StatusCode.EncryptionFailedToEstablish:
                    break;
                // Queue warnings are treated as a broken link: disconnecting sends the next ticks
                // down the retry path when IsReconnect is set.
                case StatusCode.QueueOutgoingReliableWarning:
                case StatusCode.QueueOutgoingUnreliableWarning:
                case StatusCode.QueueOutgoingAcksWarning:
                case StatusCode.QueueIncomingReliableWarning:
                case StatusCode.QueueIncomingUnreliableWarning:
                case StatusCode.QueueSentWarning:
                    NetworkFactory.Instance.Disconnect();
                    break;
                default:
                    // Any code inside the known ranges but not listed is ignored; codes outside
                    // them are logged and otherwise ignored.
                    if (NetworkFactory.StatusCode <= StatusCode.DisconnectByServerReasonUnknown ||
                        NetworkFactory.StatusCode >= StatusCode.EncryptionEstablished)
                    {
                        Debug.LogWarningFormat("视图_网络异常 unlisted status {0}", NetworkFactory.StatusCode);
                    }
                    break;
            }

            if (IsReconnect)
            {
                // Retries on every half-second tick, with no limit, until the status reads
                // Connect.
                if (NetworkFactory.StatusCode != StatusCode.Connect)
                {
                    GameLog.Info("尝试重连:"+视图_服务器列表.SelectedServer.url);
                    NetworkFactory.Instance.Connect(视图_服务器列表.SelectedServer.url);
                }
            }

        }
    }
    
    #region MV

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
    #endregion

    public bool IsReconnect
    {
        get => _isReconnect;
        set => SetProperty(ref _isReconnect, value);
    }
    
}
