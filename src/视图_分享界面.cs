/*
 * Builds a share screen that loads a QR image for the current user, shows the user id as a
 * referral code and shares a screenshot through three commands. Each command starts
 * CaptureScreenshot with its scene number. That coroutine renders CaptureCamera into a file and
 * passes the path to 视图_系统设置. The screen is also loaded through GraphNodeLoader when a 提示体力不足
 * sub-event arrives.
 */
using Peppermint.DataBinding;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class 视图_分享界面 : BaseViewModel<视图_分享界面>
{

    public Image QrImage1;
    public Image QrImage2;
    public Camera CaptureCamera;
    ICommand _shareWxFriendCommand;
    public ICommand ShareWxFriendCommand { get => _shareWxFriendCommand; set => SetProperty(ref _shareWxFriendCommand, value); }
    ICommand _shareWxCircleCommand;
    public ICommand ShareWxCircleCommand { get => _shareWxCircleCommand; set => SetProperty(ref _shareWxCircleCommand, value); }
    ICommand _shareWxFavoriteCommand;
    public ICommand ShareWxFavoriteCommand { get => _shareWxFavoriteCommand; set => SetProperty(ref _shareWxFavoriteCommand, value); }

    bool _capturing;
    public bool Capturing { get => _capturing; set => SetProperty(ref _capturing, value); }
    string _refCode;
    public string RefCode { get => _refCode; set => SetProperty(ref _refCode, value); }

    #region 事件/协议监听
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener((Hope.Common.Code.SubEventCode)(int)Hope.Common.Code.SubEventCode.提示体力不足, On提醒体力不足);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener((Hope.Common.Code.SubEventCode)(int)Hope.Common.Code.SubEventCode.提示体力不足, On提醒体力不足);
    }

    private void On提醒体力不足(ExitGames.Client.Photon.EventData response)
    {
        GraphNodeLoader.LoadNode("其他", "分享界面");
    }
    #endregion
    protected override void OnStart()
    {
        // Commands 0, 1 and 2 map to the three share targets listed on OnClickCaptureCommand.
        ShareWxFriendCommand = new DelegateCommand(() =>
        {
            
            OnClickCaptureCommand(0);
           
        }, null);
        ShareWxCircleCommand = new DelegateCommand(() =>
        {
           
            OnClickCaptureCommand(1);
            
        }, null);
        ShareWxFavoriteCommand = new DelegateCommand(() =>
        {
            
            OnClickCaptureCommand(2);
          
        }, null);

        //获取二维码ticket
        StartCoroutine(NetworkFactory.SendHttpGet($"wechat/qr/ticket?user_id={GameManager.UserId}", "获取ticket失败", (result) =>
        {
            // The HTTP result is used as the ticket for the QR image request.
            StartCoroutine(LoadQr(result));
        }));

    }
    /// <summary>
    ///  0分享给微信好友，1分享到微信朋友圈，2分享到微信收藏
    /// </summary>
    /// <param name="scene"></param>
    private void OnClickCaptureCommand(int scene)
    {
        StartCoroutine(CaptureScreenshot(scene));
    }
    protected override void OnShowStart()
    {
        RefCode = GameManager.UserId.ToString();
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

    /// <summary>
    ///  0分享给微信好友，1分享到微信朋友圈，2分享到微信收藏
    /// </summary>
    /// <param name="scene"></param>
    /// <returns></returns>
    public IEnumerator CaptureScreenshot(int scene)
    {
        Capturing = true;
        // Waiting for the end of the frame lets the current frame finish rendering before the
        // camera is read.
        yield return new WaitForEndOfFrame();

        Rect rect = new Rect(0, 0, Screen.width, Screen.height);

        // Both textures match the screen size, so the full rect passed to ReadPixels fits in each.
        RenderTexture renderTexture = new RenderTexture((int)rect.width, (int)rect.height, 24);

        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);

        CaptureCamera.targetTexture = renderTexture;
        CaptureCamera.Render();

        // Detaching the target texture returns the camera to normal rendering. The render texture
        // is made active only for ReadPixels, and the previous active one is then restored.
        CaptureCamera.targetTexture = null;
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = renderTexture;


        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();


        RenderTexture.active = currentRT;

        byte[] bytes = screenShot.EncodeToJPG();
        string fileName = "y110share";
        // The same file name is used every time, so each capture overwrites the previous one.
        string filePath = Application.persistentDataPath + Path.AltDirectorySeparatorChar + $"{fileName}.jpg";
        Debug.LogFormat($"filePath is " + filePath);

        File.WriteAllBytes(filePath, bytes);
        Capturing = false;
        // Both textures are destroyed once the JPG bytes are written, since only the file is
        // passed on.
        Destroy(screenShot);
        Destroy(renderTexture);

        BaseViewModel<视图_系统设置>.Instance.微信分享图片(filePath, scene);

        yield return null;
    }

    IEnumerator LoadQr(string ticket)
    {
        string PicUrl = "https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=" + ticket;

        if (string.IsNullOrEmpty(PicUrl))
            yield break;
        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(PicUrl))
        {

            yield return uwr.SendWebRequest();

            // On failure the error is only logged, and the images keep their current sprites.
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log(uwr.error);
            }
            else
            {
                Texture2D texture2D = DownloadHandlerTexture.GetContent(uwr);
            
                // The sprite covers the whole downloaded texture, with its pivot at the centre,
                // and is shared by both images.
                Sprite sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
               

                QrImage1.sprite = sprite;
                QrImage2.sprite = sprite;

            }
        }


    }
}
