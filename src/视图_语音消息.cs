/*
 * Drives the voice message popup. Pressing the mic clears the text, shows the view and starts
 * streaming recording, and releasing it stops recording. VoiceManager's results arrive through the
 * static 录音完成 and 录音失败, which update or hide the singleton Instance. Sending posts the recognized
 * text, not the audio file, to the chat channel held in PageTab.
 */
using System;

using ExitGames.Client.Photon;

using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;

using MongoDB.Bson;

using Peppermint.DataBinding;
using UnityEngine;

public class 视图_语音消息 : BaseViewModel<视图_语音消息>
{
    private bool _recording;
    private string _content;
    private string _filePath;
    private string _fileId;
    private ChatChannelTypeCode _pageTab;

    protected override void OnStart()
    {
        PageTab = ChatChannelTypeCode.小队;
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

    public bool Recording
    {
        get { return _recording; }
        set { SetProperty(ref _recording, value, "Recording"); }
    }

    public string Content
    {
        get { return _content; }
        set { SetProperty(ref _content, value, "Content"); }
    }

    public string FilePath
    {
        get { return _filePath; }
        set { SetProperty(ref _filePath, value, "FilePath"); }
    }

    public string FileId
    {
        get { return _fileId; }
        set { SetProperty(ref _fileId, value, "FileId"); }
    }

    /// <summary>
    /// Content is cleared here, so a send made before a new result arrives is rejected as empty.
    /// </summary>
    public void 按下话筒()
    {
        Debug.LogFormat("按下话筒");
        Recording = true;
        Content = "";
        View.Show(true);

        VoiceManager.开始流式录音();
    }

    public void 松开话筒()
    {
        Debug.LogFormat("松开话筒");
        Recording = false;
        VoiceManager.停止流式录音();
    }

    /// <summary>
    /// Static so callers can reach the singleton; result becomes the Content that 发送录音 sends, while
    /// the file path and id are only stored.
    /// </summary>
    public static void 录音完成(string filePath, string fileId, string result)
    {
        Instance.Content = result;
        Instance.FileId = fileId;
        Instance.FilePath = filePath;
    }
    /// <summary>
    /// Shows the error as a bubble message and closes the popup.
    /// </summary>
    public static void 录音失败(string errorMessage)
    {
        视图_冒泡消息.ShowMessage(errorMessage);
        Instance.View.Hide(true);
    }
    /// <summary>
    /// Only the channel code and Content are sent, and FileId appears only in the log. Empty
    /// Content shows a message and leaves the view open.
    /// </summary>
    public void 发送录音()
    {
        Debug.LogFormat("发送:" + FileId);
        if (string.IsNullOrEmpty(Content))
        {
            视图_冒泡消息.ShowMessage("不能发送空消息");
            return;
        }

        NetworkFactory.SendOperationEvent(OperationEventCode.发送聊天消息_v100, new object[] { (byte)PageTab, Content });
        View.Hide(true);
        视图_冒泡消息.ShowMessage("发送成功");
    }
    public ChatChannelTypeCode PageTab
    {
        get { return _pageTab; }
        set { SetProperty(ref _pageTab, value, "PageTab"); }
    }
    /// <summary>
    /// Names that do not parse as a ChatChannelTypeCode fall back to 小队, the same default that
    /// OnStart sets.
    /// </summary>
    public void OnClickChannelType(string tabName)
    {
        if (Enum.TryParse(tabName, out ChatChannelTypeCode channelType))
        {
            PageTab = channelType;

        }
        else
        {
            PageTab = ChatChannelTypeCode.小队;
        }
    }
}
