/*
 * Wraps the voice SDK for voice messages recorded with streaming speech recognition. Start hooks
 * the two streaming callbacks, initialises the SDK and, only if that succeeds, applies an auth
 * buffer for one fixed room. Update then polls the SDK every frame. The static start and stop
 * methods drive a recording, and the callbacks pass the file path, file id and recognised text, or
 * a failure message, to the voice-message view.
 */
using System;
using Assets.Scripts.视图;
using TencentMobileGaming;
using UnityEngine;


/// <summary>
/// 语音管理
/// </summary>
public class VoiceManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no check, so if several components exist the last one to wake is kept.
    /// </summary>
    public static VoiceManager Instance;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        //流式语音
        ITMGContext.GetInstance().GetPttCtrl().OnStreamingSpeechComplete += OnStreamingRecComplete;
        // The completion handler is static and the running handler is tied to this instance. Both
        // are attached before Init.
        ITMGContext.GetInstance().GetPttCtrl().OnStreamingSpeechisRunning += this.OnStreamingRecisRunning;


        //sdk初始化
        long openId = 10001;
        string AppID = "0000000000";
        string authKey = "YOUR_AUTH_KEY"; //语音授权密钥
        var code = ITMGContext.GetInstance().Init(AppID, openId.ToString());
        if (code != QAVError.OK)
        {

            Debug.Log("SDK初始化失败:" + code);
            // When Init fails, the auth buffer is never applied.
            return;
        }
        Debug.LogFormat("***语音服务初始化成功***");
        ITMGContext.GetInstance().GetPttCtrl().ApplyPTTAuthbuffer(GetAuthBuffer(AppID, "长坂坡世界频道",
            openId.ToString(),
            authKey));
    }
    /// <summary>
    /// 获取授权缓冲，用于验证是否有权限进入房间
    /// </summary>
    /// <param name="AppID">应用标识</param>
    /// <param name="RoomID">房间号</param>
    /// <param name="OpenId">用户openId</param>
    /// <param name="AuthKey">授权密钥</param>
    /// <returns></returns>
    public static byte[] GetAuthBuffer(string AppID, string RoomID, string OpenId, string AuthKey)
    {
        //在实际应用中，建议服务器端禁止将密钥保存在客户端以免泄漏，建议客户端向服务器端请求获取授权缓冲
        return QAVAuthBuffer.GenAuthBuffer(int.Parse(AppID), RoomID, OpenId, AuthKey);
    }

    void Update()
    {
        // Called every frame so the SDK can deliver its queued events, including the streaming
        // callbacks hooked in Start.
        QAVNative.QAVSDK_Poll();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log($"-----------OnApplicationPause {pauseStatus}");
    }

    #region 语音消息

    /// <summary>
    /// Counter for recording file names. The first recording goes to 0.silk under
    /// persistentDataPath and the next to 1.silk. It restarts at 0 on each run, so the same file
    /// names are used again.
    /// </summary>
    private static int sUid = 0;

    /// <summary>
    /// 开始流式录音
    /// </summary>
    public static void 开始流式录音()
    {
        Debug.Log("开始流式录制");
        string language = "cmn-Hans-CN";  //中文普通话
        string path = Application.persistentDataPath + string.Format("/{0}.silk", sUid++);
        // A nonzero return is reported through the completion handler as code -1, so the view gets
        // the same failure path as an SDK error.
        if (ITMGContext.GetInstance().GetPttCtrl()
            .StartRecordingWithStreamingRecognition(path, language) != 0)
        {
            //启动录音失败则告诉界面录音失败。
            OnStreamingRecComplete(-1, "", "", "");
        }
    }

    /// <summary>
    /// 停止流式录音
    /// </summary>
    public static void 停止流式录音()
    {
        ITMGContext.GetInstance().GetPttCtrl().StopRecording();
    }

    public static void OnStreamingRecComplete(int code, string fileid, string filePath, string result)
    {
        if (code == QAVError.OK)
        {
            Debug.LogFormat("filePath:" + filePath);
            Debug.LogFormat("fileid:" + fileid);
            Debug.LogFormat("result:" + result);
            Debug.LogFormat("录制完成");
            视图_语音消息.录音完成(filePath, fileid, result);
        }

        //-1 录音启动失败  4103 录音失败
        else if (code == -1)
        {
            视图_语音消息.录音失败("录制失败:流式正在录制中");
        }
        else if (code == 4103)
        {
            视图_语音消息.录音失败("录制时长太短");
        }
        else if (code == 32775)
        {
            视图_语音消息.录音失败("上传和翻译失败但是录音成功");
        }
        else if (code == 32777)
        {
            视图_语音消息.录音失败("翻译失败但是录音和上传成功");
        }
        else
        {
            视图_语音消息.录音失败("录制失败,请重试:" + Convert.ToString(code));
        }
    }
    void OnStreamingRecisRunning(int code, string fileid, string filePath, string result)
    {
        if (code == QAVError.OK)
        {
            Debug.LogFormat("filePath:" + filePath);
            Debug.LogFormat("Stream is Running");
            Debug.LogFormat("result:" + result);
            Debug.LogFormat("录制中");
            // Partial results with code OK go to the same view method as the final result. Other
            // codes are ignored here.
            视图_语音消息.录音完成(filePath, fileid, result);
        }
    }

    #endregion
}
