/*
 * Chat broadcasts for the current, team, guild and world channels arrive as network sub-events.
 * Each handler reads the fields and adds an item to that channel's list. It copies the item into
 * the combined list when the show flag is on, and pushes a line to the preview bar. System text
 * goes to the system list and the bar only. OnStart links each ChannelViewModel to its list and
 * scroll rect and selects the current channel. Until that runs, AddMessage would meet a null
 * MessageList. ActiveChannel decides which list ScrollDown moves and which channel code
 * SendMessage uses. AutoDown decides whether new messages scroll at all.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full chat view with one message list per channel plus a combined list fed from the other
/// channels.
/// </summary>
public class 视图_聊天频道 : BaseViewModel<视图_聊天频道>
{
    public UIView SettingView;

    /// <summary>
    /// Pairs a channel code and label with the list and scroll rect that SetupChannel gives it;
    /// Selected marks the one channel OnClickChannel last chose.
    /// </summary>
    public class ChannelViewModel : BindableObject
    {
        /// <summary>
        /// Assigned in SetupChannel; null until OnStart runs.
        /// </summary>
        public ObservableList<ItemViewModel> MessageList;
        /// <summary>
        /// A plain field, so assigning it raises no change notice; ScrollDown reads it to find the
        /// view to move.
        /// </summary>
        public ScrollRect ScrollRect;
        
        private string _channelName;
        private ChatChannelTypeCode _channelType;
        private ICommand _clickCommand;
        private bool _selected;

        /// <summary>
        /// Sets only code and name; ClickCommand, MessageList and ScrollRect stay unset until
        /// SetupChannel.
        /// </summary>
        public ChannelViewModel(ChatChannelTypeCode channelTypeCode, string channelName)
        {
            ChannelType = channelTypeCode;
            ChannelName = channelName;
        }

        public string ChannelName
        {
            get => _channelName;
            set => SetProperty(ref _channelName, value);
        }

        public ChatChannelTypeCode ChannelType
        {
            get => _channelType;
            set => SetProperty(ref _channelType, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }

    /// <summary>
    /// One chat line; AddMessage builds a new one per call, so a message shown both in its own
    /// channel and in the combined list is two separate objects.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private ChatChannelTypeCode _channelType;
        private ObjectId _id;
        private string _playerName;
        private string _sprite;
        private string _content;
        private ICommand _clickIconCommand;

        public ItemViewModel(ChatChannelTypeCode channelTypeCode, ObjectId id, string playerName, int characterId, string content)
        {
            // A linear search of the character table; an unknown id only logs and leaves Sprite
            // unset.
            var meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterId);
            // On a match the icon is the character model's IconPrefab value, stored as the string
            // the view binds to.
            if (meta != null)
            {
                var modelMeta = meta.ModelMeta;
                Sprite = modelMeta.IconPrefab;
            }
            else
            {
                Debug.LogErrorFormat("not found character id " + characterId);
            }
            ChannelType = channelTypeCode;
            Id = id;
            PlayerName = playerName;
            Content = content;
            // Each item gets its own command bound to its own OnClickIcon, so the click uses that
            // item's Id.
            ClickIconCommand = new DelegateCommand(OnClickIcon);
        }

        /// <summary>
        /// System lines are built with ObjectId.Empty, so clicking their icon sends the empty id.
        /// </summary>
        private void OnClickIcon()
        {
            // Clicking a sender's icon sends their id with the share-location operation.
            NetworkFactory.SendOperationEvent(OperationEventCode.共享位置, Id);
        }

        public ChatChannelTypeCode ChannelType
        {
            get => _channelType;
            set => SetProperty(ref _channelType, value);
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

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        public ICommand ClickIconCommand
        {
            get => _clickIconCommand;
            set => SetProperty(ref _clickIconCommand, value);
        }
    }

    /// <summary>
    /// Each list is shared by reference with one ChannelViewModel after SetupChannel, so AddMessage
    /// on the model changes the list bound here.
    /// </summary>
    public ObservableList<ItemViewModel> 系统消息列表 { get; set; } =new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 当前消息列表 { get; set; } =new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 世界消息列表 { get; set; } =new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 队伍消息列表 { get; set; } =new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 帮派消息列表 { get; set; } =new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 综合消息列表 { get; set; } =new ObservableList<ItemViewModel>();

    /// <summary>
    /// Created by field initializers, so they exist before OnStart, but only SetupChannel puts them
    /// into ChannelViewModelList.
    /// </summary>
    public ChannelViewModel 系统频道 { get; set; } = new ChannelViewModel(ChatChannelTypeCode.系统, "系统");
    public ChannelViewModel 当前频道 { get; set; } = new ChannelViewModel(ChatChannelTypeCode.当前, "当前");
    public ChannelViewModel 世界频道 { get; set; } = new ChannelViewModel(ChatChannelTypeCode.世界, "世界");
    public ChannelViewModel 队伍频道 { get; set; } = new ChannelViewModel(ChatChannelTypeCode.队伍, "队伍");
    public ChannelViewModel 帮派频道 { get; set; } = new ChannelViewModel(ChatChannelTypeCode.帮派, "帮派");
    public ChannelViewModel 综合频道 { get; set; } = new ChannelViewModel(ChatChannelTypeCode.综合, "综合");

    /// <summary>
    /// Default to false and are set to true in OnStart; they affect only copies into the combined
    /// list.
    /// </summary>
    private bool _显示世界频道;
    private bool _显示队伍频道;
    private bool _显示当前频道;
    private bool _显示帮派频道;
    private bool _autoDown;
    private ICommand _clickAutoDownCommand;

    /// <summary>
    /// Holds the enum's default value until OnStart selects the current channel.
    /// </summary>
    private ChatChannelTypeCode _activeChannel;

    /// <summary>
    /// Filled in SetupChannel call order: current, team, guild, world, system, combined; lookups by
    /// channel type take the first match.
    /// </summary>
    public ObservableList<ChannelViewModel> ChannelViewModelList { get; set; } = new ObservableList<ChannelViewModel>();
    public InputField _InputField;
    public ScrollRect _ScrollRect_当前;
    public ScrollRect _ScrollRect_队伍;
    public ScrollRect _ScrollRect_帮派;
    public ScrollRect _ScrollRect_世界;
    public ScrollRect _ScrollRect_系统;
    public ScrollRect _ScrollRect_综合;
    
    /// <summary>
    /// Pairs with OnDisable, which removes the same five handlers, so broadcasts are handled only
    /// while the view is enabled.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.广播当前, 频道_广播当前消息);
        NetworkFactory.AddSubEventListener(SubEventCode.广播队伍, 频道_广播队伍消息);
        NetworkFactory.AddSubEventListener(SubEventCode.广播帮派, 频道_广播帮派消息);
        NetworkFactory.AddSubEventListener(SubEventCode.广播世界, 频道_广播世界消息);
        NetworkFactory.AddSubEventListener(SubEventCode.广播系统, 频道_广播系统消息);
    }

    private void OnDisable()
    {
        
        NetworkFactory.RemoveSubEventListener(SubEventCode.广播当前, 频道_广播当前消息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.广播队伍, 频道_广播队伍消息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.广播帮派, 频道_广播帮派消息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.广播世界, 频道_广播世界消息);
        NetworkFactory.RemoveSubEventListener(SubEventCode.广播系统, 频道_广播系统消息);
    }

    public void 开始录制()
    {
    }
    public void 停止录制()
    {
    }
    private void 频道_广播当前消息(ExitGames.Client.Photon.EventData response)
    {
        // Keys 1–4 are id, name, character id and text; the character id is read as a byte and
        // widened to int.
        response.Parameters.TryReadDic(1, out ObjectId id);
        response.Parameters.TryReadDic(2, out string playerName);
        response.Parameters.TryReadDic(3, out byte characterId);
        response.Parameters.TryReadDic(4, out string content);
        Debug.LogFormat("收到了当前消息:{0}",playerName);
        // The message always goes to its own channel list; only the combined copy depends on a
        // flag.
        AddMessage(当前频道, ChatChannelTypeCode.当前, id, playerName, characterId, content);
        // The combined channel only receives kinds of message whose show flag is on; the flag is
        // checked when the message arrives.
        if (显示当前频道)
        {
            AddMessage(综合频道, ChatChannelTypeCode.当前, id, playerName, characterId, content);
        }
        // Every channel message also goes to the preview bar, whatever the show flags.
        视图_聊天面板.Instance.PushToCache(ChatChannelTypeCode.当前, id, playerName, content);
    }

    /// <summary>
    /// Reads the same four keys as the current-channel handler; only the target list, flag and
    /// channel code differ.
    /// </summary>
    private void 频道_广播队伍消息(ExitGames.Client.Photon.EventData response)
    {
        Debug.LogFormat("收到了队伍消息");
        response.Parameters.TryReadDic(1, out ObjectId id);
        response.Parameters.TryReadDic(2, out string playerName);
        response.Parameters.TryReadDic(3, out byte characterId);
        response.Parameters.TryReadDic(4, out string content);
        AddMessage(队伍频道, ChatChannelTypeCode.队伍, id, playerName, characterId, content);
        if (显示队伍频道)
        {
            AddMessage(综合频道, ChatChannelTypeCode.队伍, id, playerName, characterId, content);
        }
        视图_聊天面板.Instance.PushToCache(ChatChannelTypeCode.队伍, id, playerName, content);
    }
    /// <summary>
    /// Guild messages follow the same key layout and flow as team messages.
    /// </summary>
    private void 频道_广播帮派消息(ExitGames.Client.Photon.EventData response)
    {
        Debug.LogFormat("收到了帮派消息");
        response.Parameters.TryReadDic(1, out ObjectId id);
        response.Parameters.TryReadDic(2, out string playerName);
        response.Parameters.TryReadDic(3, out byte characterId);
        response.Parameters.TryReadDic(4, out string content);
        AddMessage(帮派频道, ChatChannelTypeCode.帮派, id, playerName, characterId, content);
        if (显示帮派频道)
        {
            AddMessage(综合频道, ChatChannelTypeCode.帮派, id, playerName, characterId, content);
        }
        视图_聊天面板.Instance.PushToCache(ChatChannelTypeCode.帮派, id, playerName, content);
    }
    /// <summary>
    /// World messages follow the same key layout and flow, gated by the world show flag.
    /// </summary>
    private void 频道_广播世界消息(ExitGames.Client.Photon.EventData response)
    {
        Debug.LogFormat("收到了世界消息");
        response.Parameters.TryReadDic(1, out ObjectId id);
        response.Parameters.TryReadDic(2, out string playerName);
        response.Parameters.TryReadDic(3, out byte characterId);
        response.Parameters.TryReadDic(4, out string content);
        AddMessage(世界频道, ChatChannelTypeCode.世界, id, playerName, characterId, content);
        if (显示世界频道)
        {
            AddMessage(综合频道, ChatChannelTypeCode.世界, id, playerName, characterId, content);
        }
        视图_聊天面板.Instance.PushToCache(ChatChannelTypeCode.世界, id, playerName, content);
    }
    private void 频道_广播系统消息(ExitGames.Client.Photon.EventData response)
    {
        // System broadcasts carry only the text, under key 1.
        response.Parameters.TryReadDic(1, out string content);
        插入系统消息(content);
    }
    public static void 插入系统消息(string content)
    {
        // Static so other code can post system text; it needs both view instances to exist. It
        // uses empty id and name and character id 1 for the icon.
        视图_聊天频道.Instance.AddMessage(视图_聊天频道.Instance.系统频道, ChatChannelTypeCode.系统, ObjectId.Empty, "",  1, content);
        // The empty name makes the preview bar use its nameless line format.
        视图_聊天面板.Instance.PushToCache(ChatChannelTypeCode.系统, ObjectId.Empty, "", content);
    }

    /// <summary>
    /// Through SetProperty the bound toggles see changes; turning a flag off stops later copies but
    /// leaves messages already in the combined list.
    /// </summary>
    public bool 显示世界频道
    {
        get => _显示世界频道;
        set => SetProperty(ref _显示世界频道, value);
    }

    public bool 显示队伍频道
    {
        get => _显示队伍频道;
        set => SetProperty(ref _显示队伍频道, value);
    }

    public bool 显示当前频道
    {
        get => _显示当前频道;
        set => SetProperty(ref _显示当前频道, value);
    }

    public bool 显示帮派频道
    {
        get => _显示帮派频道;
        set => SetProperty(ref _显示帮派频道, value);
    }

    /// <summary>
    /// Read by AddMessage before it starts a scroll; set by channel clicks, view show, the toggle
    /// command and dragging.
    /// </summary>
    public bool AutoDown
    {
        get => _autoDown;
        set => SetProperty(ref _autoDown, value);
    }

    public ICommand ClickAutoDownCommand
    {
        get => _clickAutoDownCommand;
        set => SetProperty(ref _clickAutoDownCommand, value);
    }

    /// <summary>
    /// The same value is cast to a byte and sent in SendMessage, so when the system or combined
    /// channel is active its code is what gets sent.
    /// </summary>
    public ChatChannelTypeCode ActiveChannel
    {
        get => _activeChannel;
        set => SetProperty(ref _activeChannel, value);
    }

    protected override void OnStart()
    {
        // The order of these calls sets the order of ChannelViewModelList.
        SetupChannel(当前频道, 当前消息列表, _ScrollRect_当前);
        SetupChannel(队伍频道, 队伍消息列表, _ScrollRect_队伍);
        SetupChannel(帮派频道, 帮派消息列表, _ScrollRect_帮派);
        SetupChannel(世界频道, 世界消息列表, _ScrollRect_世界);
        SetupChannel(系统频道, 系统消息列表, _ScrollRect_系统);
        SetupChannel(综合频道, 综合消息列表, _ScrollRect_综合);
        显示世界频道 = true;
        显示队伍频道 = true;
        显示帮派频道 = true;
        显示当前频道 = true;
        // The command is created here, so it is null until OnStart runs.
        ClickAutoDownCommand = new DelegateCommand(OnClickAutoDown);
        // Starts on the current channel, which also switches auto-scroll on.
        OnClickChannel(当前频道);
    }

    void OnClickAutoDown()
    {
        // Toggles following new messages; turning it on jumps to the bottom at once.
        AutoDown = !AutoDown;
        if (AutoDown)
        {
            StartCoroutine(ScrollDown());
        }
    }

    #region MV

    protected override void OnShowStart()
    {
        // Each time the view opens it follows new messages again.
        AutoDown = true;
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

    /// <summary>
    /// The lambda captures this channel, so each click command selects its own model; calling this
    /// twice for one channel would add it to the list twice.
    /// </summary>
    private void SetupChannel(ChannelViewModel channelViewModel, ObservableList<ItemViewModel> messageList, ScrollRect scrollRect)
    {
        channelViewModel.ClickCommand = new DelegateCommand(()=>OnClickChannel(channelViewModel));
        channelViewModel.MessageList = messageList;
        channelViewModel.ScrollRect = scrollRect;
        ChannelViewModelList.Add(channelViewModel);
    }

    /// <summary>
    /// Lets other views jump to a channel by code, such as the preview bar when an item is clicked;
    /// a code with no model does nothing.
    /// </summary>
    public void SwitchChannel(ChatChannelTypeCode channelTypeCode)
    {
        var vm = ChannelViewModelList.FirstOrDefault(p=>p.ChannelType==channelTypeCode);
        if (vm != null)
        {
            OnClickChannel(vm);
        }
    }
    
    /// <summary>
    /// ScrollDown starts before ActiveChannel changes, but it waits until the end of the frame
    /// before reading ActiveChannel, so it scrolls the newly chosen list.
    /// </summary>
    private void OnClickChannel(ChannelViewModel channelViewModel)
    {
        AutoDown = true;
        StartCoroutine(ScrollDown());
        // Only one channel is selected at a time.
        foreach (var channelViewModelElement in ChannelViewModelList)
        {
            if (channelViewModel != channelViewModelElement)
            {
                // Clears every other channel; the chosen one is set after the loop, so it ends
                // selected even if it is not in the list.
                channelViewModelElement.Selected = false;
            }
        }

        ActiveChannel = channelViewModel.ChannelType;
        channelViewModel.Selected = true;
    }
    
    /// <summary>
    /// No item is added here; lists change only through the broadcast handlers and the
    /// system-message helper.
    /// </summary>
    public void SendMessage()
    {
        // Blocks empty text; the input field keeps its content only until the send.
        if (string.IsNullOrEmpty(_InputField.text))
        {
            视图_冒泡消息.ShowMessage("不能发送空消息");
            return;
        }
        var reqContent = _InputField.text;
        _InputField.text = "";
        // The active channel is sent as a byte, so channel codes must fit in a byte.
        NetworkFactory.SendOperationEvent(OperationEventCode.发送聊天, (byte)ActiveChannel, reqContent);
    }

    /// <summary>
    /// At the cap the oldest goes first, e.g. with 50 items one is removed and one added, leaving
    /// 50.
    /// </summary>
    private void AddMessage(ChannelViewModel channel,ChatChannelTypeCode channelTypeCode, ObjectId id, string playerName, int characterId, string content)
    {
        // Each list holds at most 50 messages, dropping the oldest first.
        if (channel.MessageList.Count >= 50)
        {
            channel.MessageList.RemoveAt(0);
        }
        var vm = new ItemViewModel(channelTypeCode, id, playerName, characterId, content);
        channel.MessageList.Add(vm);
        // The scroll also runs for messages on channels that are not active; it then moves the
        // active list, not the one that changed.
        if (AutoDown)
        {
            StartCoroutine(ScrollDown());
        }
    }

    /// <summary>
    /// A normalized vertical position of 0 is the bottom of a ScrollRect.
    /// </summary>
    private IEnumerator ScrollDown()
    {
        yield return new WaitForEndOfFrame();
        // Only the active channel's list scrolls; other lists keep their position.
        var i =ChannelViewModelList.FirstOrDefault(p=>p.ChannelType== ActiveChannel)?.ScrollRect;
        // Null when no model has the active type or when that channel's scroll rect was never
        // assigned.
        if (i!=null)
        {
            i.verticalNormalizedPosition = 0f;
        }
    }

    /// <summary>
    /// 监听发送消息事件
    /// </summary>
    private void OnGUI()
    {
        // GetKey is true while the key is held and OnGUI can run several times a frame; the send
        // clears the text, so the empty check stops repeat sends.
        if (_InputField.isFocused && _InputField.text!="")
        {
            // Only the main Return key is checked; KeyCode.KeypadEnter is a separate key code.
            if (Input.GetKey(KeyCode.Return))
            {
                SendMessage();
            }
        }
    }

    /// <summary>
    /// Only clears AutoDown; a channel click, the view being shown again or the auto-down toggle
    /// turns it back on.
    /// </summary>
    public void 开始拖动()
    {
        // Dragging the list stops auto-scroll so reading older lines is not interrupted.
        AutoDown = false;
    }
}
