/*
 * Shows a chat ticker of at most five recent messages and links it to the full chat channel
 * screen. PushToCache wraps each message in an ItemViewModel with its own click command and queues
 * it. A coroutine started in OnStart moves one queued item into the bound ViewModelList every half
 * second, dropping the oldest past five and scrolling to the bottom. Clicking an item switches
 * 视图_聊天频道 to that item's channel and loads the chat node. The microphone handlers forward to
 * 视图_语音消息.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

public class 视图_聊天面板 : BaseViewModel<视图_聊天面板>
{

    public class ItemViewModel : BindableObject
    {
        private ObjectId _id;
        private string _playerName;
        private string _content;
        private ICommand _clickCommand;
        private ChatChannelTypeCode _chatChannel;

        public ItemViewModel(ChatChannelTypeCode channelTypeCode, ObjectId id, string playerName, string content)
        {
            Id = id;
            PlayerName = playerName;
            // Both branches keep the same leading spaces and colour tag, so messages with and
            // without a sender name line up.
            if (!string.IsNullOrEmpty(playerName))
            {
                Content =  $"         <color=#00FFF8FF>[{playerName}]</color> " + content;
            }
            else
            {
                Content =  $"         <color=#00FFF8FF></color> " + content;
            }
            ChatChannel = channelTypeCode;
        }

        public ObjectId Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string PlayerName
        {
            get => _playerName;
            set => SetProperty(ref _playerName, value);
        }

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public ChatChannelTypeCode ChatChannel
        {
            get => _chatChannel;
            set => SetProperty(ref _chatChannel, value);
        }
    }

    public ObservableList<ItemViewModel> ViewModelList { get; set; } =new ObservableList<ItemViewModel>();
    
    public ScrollRect _ScrollRect;

    protected override void OnStart()
    {
        StartCoroutine(BarMessageQueue());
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

    public void 按下话筒()
    {
        视图_语音消息.Instance.按下话筒();
    }

    public void 松开话筒()
    {
        视图_语音消息.Instance.松开话筒();
    }
    
    public void PushToCache(ChatChannelTypeCode channelTypeCode, ObjectId id, string playerName, string content)
    {
        var vm = new ItemViewModel(channelTypeCode, id, playerName, content);
        // The lambda captures this vm, so each click opens the channel of the message that was
        // clicked.
        vm.ClickCommand = new DelegateCommand(()=>OnClickItem(vm));
        _barCache.Add(vm);
    }

    private void OnClickItem(ItemViewModel vm)
    {
        Debug.LogFormat("你点击了item");
        视图_聊天频道.Instance.SwitchChannel(vm.ChatChannel);
        GraphNodeLoader.LoadNode("其他", "聊天频道");
    }

    void AddToBarList(ItemViewModel vm)
    {
        // With five items shown, adding a sixth first removes index 0, the oldest, so the list
        // stays at five.
        if (ViewModelList.Count >= 5)
        {
            ViewModelList.RemoveAt(0);
        }
        ViewModelList.Add(vm);
        StartCoroutine(ScrollDown());
    }
    private IEnumerator ScrollDown()
    {
        // Waiting for the end of the frame lets layout include the new item before scrolling. A
        // value of 0 is the bottom of the scroll range.
        yield return new WaitForEndOfFrame();
        _ScrollRect.verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// First-in, first-out buffer between PushToCache and the visible list.
    /// </summary>
    private List<ItemViewModel> _barCache = new List<ItemViewModel>();
    private IEnumerator BarMessageQueue()
    {
        while (true)
        {
            // Limits the display rate: a burst of three messages appears over about 1.5 seconds.
            yield return new WaitForSeconds(0.5f);
            if (_barCache.Count > 0)
            {
                var vm = _barCache[0];
                AddToBarList(vm);
                _barCache.RemoveAt(0);
            }
        }
    }

    public void OnClickChatPanel()
    {
        GraphNodeLoader.LoadNode("其他", "聊天频道");
    }

    public void OnLinkSelection(string linkID, string linkText, int linkIndex)
    {
        Debug.Log("MHT Link Index: " + linkIndex + " with ID [" + linkID + "] and Text \"" + linkText + "\" has been selected.");
    }
}
