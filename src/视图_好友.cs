using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View model of the friends panel: one ItemViewModel per friend, keyed by player id, with total
/// and online counts, a red-dot flag and a mail alert.
/// </summary>
public class 视图_好友 : BaseViewModel<视图_好友>
{
	#region ListProperty
	public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
	#endregion

	#region Property
	int _totalFriends;
	int _onlineFriends;
	public int TotalFriends
	{
		get { return _totalFriends; }
		set { SetProperty(ref _totalFriends, value); }
	}
	public int OnlineFriends
	{
		get { return _onlineFriends; }
		set { SetProperty(ref _onlineFriends, value); }
	}


	bool _hasNew;
	/// <summary>
	/// 是否有新消息
	/// </summary>
	public bool HasNew
	{
		get { return _hasNew; }
		set { SetProperty(ref _hasNew, value); }
	}

	private bool _mailAlert;
	public bool MailAlert
	{
		get { return _mailAlert; }
		set { SetProperty(ref _mailAlert, value); }
	}

	private ICommand _clickAlertCommand;
	public ICommand ClickAlertCommand
	{
		get { return _clickAlertCommand; }
		set { SetProperty(ref _clickAlertCommand, value); }
	}

	private bool _hasNewCandidate;
	/// <summary>
	/// 是否有新申请加好友
	/// </summary>
	public bool HasNewCandidate
	{
		get { return _hasNewCandidate; }
		set
		{
			SetProperty(ref _hasNewCandidate, value);
			UpdateNewCircle();
		}
	}

	public ItemViewModel SelectedViewModel { get; set; }
	#endregion

	public InputField inputField;
	public ScrollRect scrollRect;

	void OnEnable()
	{
		NetworkFactory.AddSubEventListener(SubEventCode.好友_清空聊天记录, 好友_清空聊天记录);
		NetworkFactory.AddSubEventListener(SubEventCode.好友_聊天记录, 好友_聊天记录);
		NetworkFactory.AddSubEventListener(SubEventCode.好友_好友列表, 好友_好友列表);
		NetworkFactory.AddSubEventListener(SubEventCode.好友_新好友通知, 好友_新好友通知);
		NetworkFactory.AddSubEventListener(SubEventCode.好友_删除好友, 好友_删除好友);
		NetworkFactory.AddSubEventListener(SubEventCode.好友_私聊消息通知, 好友_新消息通知);
		NetworkFactory.AddSubEventListener(SubEventCode.Alert_新邮件, Alert_新邮件);
		NetworkFactory.AddSubEventListener(SubEventCode.好友_上线, On好友_上线);
	}

	void OnDisable()
	{
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_清空聊天记录, 好友_清空聊天记录);
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_聊天记录, 好友_聊天记录);
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_好友列表, 好友_好友列表);
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_新好友通知, 好友_新好友通知);
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_删除好友, 好友_删除好友);
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_私聊消息通知, 好友_新消息通知);
		NetworkFactory.RemoveSubEventListener(SubEventCode.Alert_新邮件, Alert_新邮件);
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_上线, On好友_上线);
	}

	/// <summary>
	/// Updates the status only for a friend already in the list; an online notice for an unknown id
	/// is logged and dropped, so it never adds an entry.
	/// </summary>
	private void On好友_上线(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte)1, out ObjectId id);
		GameUtils.TryReadDic(response.Parameters, (byte)2, out PlayerOnlineStatus playerOnlineStatus);
		Debug.LogFormat("收到了好友上线的消息 {0},{1}", id, playerOnlineStatus);
		var vm = ViewModelList.FirstOrDefault(p => p.Id == id);
		if (vm != null)
		{
			Debug.LogFormat("收到了好友上线的消息A {0},{1}", id, playerOnlineStatus);
			vm.OnlineStatus = playerOnlineStatus;
		}
		else
		{
			Debug.LogFormat("收到了好友上线的消息B {0},{1}", id, playerOnlineStatus);
		}
	}

	private void Alert_新邮件(EventData response)
	{
		MailAlert = true;
	}

	private void OnClickAlert()
	{
		Debug.LogFormat("OnClickAlert mail");
		MailAlert = false;
	}

	#region Event
	/// <summary>
	/// A message from someone not yet in the list creates a bare entry via SetupNewFriend, with no
	/// name, level or icon until a friend list reply fills them in.
	/// </summary>
	private void 好友_新消息通知(EventData response)
	{
		Debug.LogFormat("收到了新消息 {0}", View.IsHidden);
		GameUtils.TryReadDic(response.Parameters, (byte)1, out ObjectId sendPlayerId);
		GameUtils.TryReadDic(response.Parameters, (byte)2, out Dictionary<byte, object> dic);
		var vm = SetupNewFriend(sendPlayerId);
		if (vm != null)
		{
			UpdateNewCircle();
			AddHistory(vm, dic);
			// The message is marked unread unless its chat is the open one and the panel is
			// showing; UpdateNewCircle then raises the red dot.
			if (vm != SelectedViewModel || View.IsHidden)
			{
				vm.HasUnread = true;
				UpdateNewCircle();
			}
		}
	}

	private void 好友_删除好友(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte)1, out ObjectId fid);
		var vm = ViewModelList.FirstOrDefault(p => p.Id == fid);
		if (vm != null)
		{
			// Clearing the chat of the open conversation empties the visible history, since
			// SelectedViewModel still points at the removed entry.
			if (vm == SelectedViewModel)
			{
				vm.ChatList.Clear();
			}
			// The counts are not refreshed here, so TotalFriends and OnlineFriends keep their old
			// values until the next friend list reply.
			ViewModelList.Remove(vm);
		}
	}

	private void 好友_新好友通知(EventData response)
	{
		AddFriend(response.Parameters);
	}
	#endregion

	protected override void OnStart()
	{
		// Placeholder selection with an empty id, so SelectedViewModel is never null after start;
		// 发送消息 refuses to send while this placeholder is selected.
		SelectedViewModel = new ItemViewModel(ObjectId.Empty);
		ClickAlertCommand = new DelegateCommand(OnClickAlert);
	}

	protected override void OnShowStart()
	{
		// Requests the list on every show; replies merge into existing entries by id rather than
		// clearing the list.
		NetworkFactory.SendOperationEvent(OperationEventCode.好友_好友列表);
		if (SelectedViewModel != null)
		{
			SelectedViewModel.HasUnread = false;
			UpdateNewCircle();
			StartCoroutine(ScrollDown());
		}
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

	#region Event
	/// <summary>
	/// Friends missing from a reply are not removed, since the list is only merged; the counts are
	/// rebuilt from the whole list afterwards.
	/// </summary>
	public void 好友_好友列表(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte)1, out IList list);
		foreach (Dictionary<byte, object> dic in list)
		{
			AddFriend(dic);
		}
		RefreshCount();
	}

	private void RefreshCount()
	{
		TotalFriends = ViewModelList.Count;
		OnlineFriends = ViewModelList.Count(p => p.OnlineStatus == PlayerOnlineStatus.在线);
	}

	/// <summary>
	/// Reads player id from key 2, character id from 3, name from 4, level from 5 and status from
	/// 8; each is a direct cast, so a missing key or a wrong type throws.
	/// </summary>
	void AddFriend(Dictionary<byte, object> dic)
	{
		var playerId = (ObjectId)dic[(byte)2];
		var characterId = (byte)dic[(byte)3];
		var level = (int)dic[(byte)5];
		var name = (string)dic[(byte)4];
		var vm = SetupNewFriend(playerId);

		// An unknown character id gives a null meta and the next line throws.
		var meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterId);
		var model = meta.ModelMeta;

		vm.Level = level;
		vm.Sprite = model.IconPrefab;
		vm.Name = name;
		vm.Meta = meta;
		vm.OnlineStatus = (PlayerOnlineStatus)dic[(byte)8];
	}
	#endregion

	/// <summary>
	/// Returns the existing entry for this id or adds a new one, so one id never gets two entries.
	/// </summary>
	private ItemViewModel SetupNewFriend(ObjectId id)
	{
		var vm = ViewModelList.FirstOrDefault(p => p.Id == id);
		if (vm != null)
		{
			return vm;
		}
		vm = new ItemViewModel(id);
		// The commands capture this vm, so clicks act on the entry even after the list is
		// reordered.
		vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
		vm.GetMenuCommand = new DelegateCommand(() => GetMenuCommand(vm));
		ViewModelList.Add(vm);
		return vm;
	}

	/// <summary>
	/// 选中聊天好友
	/// </summary>
	/// <param name="vm"></param>
	protected void OnClickItem(ItemViewModel vm)
	{
		foreach (var item in ViewModelList)
		{
			item.Selected = false;
		}
		vm.Selected = true;
		vm.HasUnread = false;
		UpdateNewCircle();
		SelectedViewModel = vm;
		// Publishes the selection under "ActiveChatViewModel" so the chat pane binds to the
		// selected friend's ChatList.
		BindingHelper.AddSource("ActiveChatViewModel", SelectedViewModel);

		// History is fetched once per friend; later clicks reuse ChatList, which new message
		// notices keep appending to.
		if (!vm.IsHistoryLoaded)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.好友_聊天记录, vm.Id);
		}
		// 拉到最下面
		StartCoroutine(ScrollDown());
	}

	protected void GetMenuCommand(ItemViewModel vm)
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.好友_推荐, vm.Id);
	}

	public void AddMessageEvent(Components.Events.SendFriendMessage e)
	{

	}

	/// <summary>
	/// Waits until the end of the frame so the layout includes the rows just added before jumping;
	/// 0 is the bottom of a vertical ScrollRect.
	/// </summary>
	IEnumerator ScrollDown()
	{
		yield return new WaitForEndOfFrame();
		scrollRect.verticalNormalizedPosition = 0;
	}

	#region Event
	public void 好友_清空聊天记录(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte)1, out ObjectId fid);
		var vm = ViewModelList.FirstOrDefault(p => p.Id == fid);
		if (vm != null)
		{
			vm.ChatList.Clear();
		}
		// Shows the success bubble even when the friend is no longer in the list.
		视图_冒泡消息.ShowMessage("清除成功");
	}

	/// <summary>
	/// 清空聊天记录
	/// </summary>
	public void ClearMessage()
	{

		if (SelectedViewModel != null)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.好友_清空聊天记录, SelectedViewModel.Id);
		}
	}

	/// <summary>
	/// Replaces the whole history of that friend; a reply for an id not in the list is ignored and
	/// does not mark anything loaded.
	/// </summary>
	public void 好友_聊天记录(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte)1, out ObjectId fid);
		GameUtils.TryReadDic(response.Parameters, (byte)2, out IList list);
		var vm = ViewModelList.FirstOrDefault(p => p.Id == fid);
		if (vm == null)
		{
			return;
		}
		vm.IsHistoryLoaded = true;
		vm.ChatList.Clear();
		foreach (Dictionary<byte, object> dic in list)
		{
			AddHistory(vm, dic);
		}
		// 拉到最下面
		StartCoroutine(ScrollDown());
	}

	/// <summary>
	/// Reads content from key 3, history type from 4 and time from 5; a missing key or a wrong type
	/// throws.
	/// </summary>
	private void AddHistory(ItemViewModel vm, Dictionary<byte, object> dic)
	{
		Debug.LogFormat("收到了和{0}相关的消息", vm.Name);
		var historyTypeObj = dic[(byte)4];
		var historyType = (FriendChatHistoryType)historyTypeObj;
		var contentObj = dic[(byte)3];
		string content = (string)contentObj;
		var createdAtObj = dic[(byte)5];
		var createdAt = (System.DateTime)createdAtObj;

		var chatItemViewModel = new ChatItemViewModel(vm)
		{
			HistoryType = historyType,
			Content = content,
			CreatedAt = createdAt,
		};
		vm.ChatList.Add(chatItemViewModel);

		// ScrollDown
		StartCoroutine(ScrollDown());
	}
	#endregion

	#region Class
	public class ItemViewModel : BindableObject
	{
		public ObservableList<ChatItemViewModel> ChatList { get; set; } = new ObservableList<ChatItemViewModel>();
		public ObjectId Id;
		public CharacterObject Meta;
		public ItemViewModel(ObjectId id)
		{
			Id = id;
		}

		string _name;
		string _desc;
		public bool IsHistoryLoaded;
		string _sprite;
		PlayerOnlineStatus _onlineStatus;
		int _level;
		bool _hasUnread;
		ICommand _clickCommand;
		ICommand _getMenuCommand;
		bool _selected;
		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}
		public string Sprite
		{
			get { return _sprite; }
			set { SetProperty(ref _sprite, value); }
		}
		public PlayerOnlineStatus OnlineStatus
		{
			get { return _onlineStatus; }
			set { SetProperty(ref _onlineStatus, value); }
		}
		public int Level
		{
			get { return _level; }
			set { SetProperty(ref _level, value); }
		}
		public bool HasUnread
		{
			get { return _hasUnread; }
			set { SetProperty(ref _hasUnread, value); }
		}
		public ICommand ClickCommand
		{
			get { return _clickCommand; }
			set { SetProperty(ref _clickCommand, value); }
		}
		public ICommand GetMenuCommand
		{
			get { return _getMenuCommand; }
			set { SetProperty(ref _getMenuCommand, value); }
		}
		public bool Selected
		{
			get { return _selected; }
			set { SetProperty(ref _selected, value); }
		}

	}

	public class ChatItemViewModel : BindableObject
	{
		public CharacterObject Meta;
		public ItemViewModel Vm;
		public ChatItemViewModel(ItemViewModel vm)
		{
			Vm = vm;
		}

		/// <summary>
		/// Self messages show the local hero's name and icon; all other messages take them from the
		/// friend entry, so they follow later renames.
		/// </summary>
		public string Name
		{
			get
			{
				if (HistoryType == FriendChatHistoryType.Self)
				{
					return HeroManager.HeroName;
				}
				else
				{
					return Vm.Name;
				}
			}
		}

		DateTime _createdAt;
		public DateTime CreatedAt
		{
			get { return _createdAt; }
			set { SetProperty(ref _createdAt, value); }
		}

		public string Sprite
		{
			get
			{
				if (HistoryType == FriendChatHistoryType.Self)
				{
					return HeroManager.CharacterMeta.ModelMeta.IconPrefab;
				}
				else
				{
					return Vm.Sprite;
				}
			}
		}

		string _content;
		public string Content
		{
			get { return _content; }
			set { SetProperty(ref _content, value); }
		}

		FriendChatHistoryType _historyType;
		public FriendChatHistoryType HistoryType
		{
			get { return _historyType; }
			set { SetProperty(ref _historyType, value); }
		}
	}
	#endregion

	public void 发送消息()
	{
		if (string.IsNullOrEmpty(inputField.text))
		{
			视图_冒泡消息.ShowMessage("不能发送空消息");
			return;
		}
		// Only the empty placeholder id is rejected; any id from the list can receive a message.
		if (SelectedViewModel.Id == ObjectId.Empty)
		{
			视图_冒泡消息.ShowMessage("请选择聊天对象");
			return;
		}
		NetworkFactory.SendOperationEvent(OperationEventCode.好友_发消息, SelectedViewModel.Id, inputField.text);
		// The text is not added to ChatList here; the sent line appears only if the server echoes
		// it as a new message notice.
		inputField.text = "";
	}

	/// <summary>
	/// The red dot is on while a friend request is pending or any friend has unread messages; the
	/// first hit ends the loop.
	/// </summary>
	void UpdateNewCircle()
	{
		HasNew = false;
		if (HasNewCandidate)
		{
			HasNew = true;
			return;
		}
		foreach (var vm in ViewModelList)
		{
			if (vm.HasUnread)
			{
				HasNew = true;
				return;
			}
		}
	}

	/// <summary>
	/// OnGUI can run several times per frame, but the field is emptied on the first send, so the
	/// non-empty check keeps repeats from sending twice.
	/// </summary>
	void OnGUI()
	{
		if (inputField.isFocused && inputField.text != "" && Input.GetKey(KeyCode.Return))
		{
			发送消息();
		}
	}
}
