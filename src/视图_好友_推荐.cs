using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Recommendation panel: lists suggested players and sends a friend request for the chosen one.
/// </summary>
public class 视图_好友_推荐 : BaseViewModel<视图_好友_推荐>
{
	#region ListProperty
	public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
	#endregion

	#region Property
	string _selectedName;
	public string SelectedName
	{
		get { return _selectedName; }
		set { SetProperty(ref _selectedName, value); }
	}
	string _modelName;
	public string ModelName
	{
		get { return _modelName; }
		set { SetProperty(ref _modelName, value); }
	}

	string _selectedSprite;
	public string SelectedSprite
	{
		get { return _selectedSprite; }
		set { SetProperty(ref _selectedSprite, value); }
	}

	bool _hasSelectedItem;
	public bool HasSelectedItem
	{
		get { return _hasSelectedItem; }
		set { SetProperty(ref _hasSelectedItem, value); }
	}
	#endregion

	public ObjectId selectedId = ObjectId.Empty;

	void OnEnable()
	{
		NetworkFactory.AddSubEventListener(SubEventCode.好友_推荐, 好友_推荐);
	}

	void OnDisable()
	{
		NetworkFactory.RemoveSubEventListener(SubEventCode.好友_推荐, 好友_推荐);
	}

	protected override void OnStart()
	{

	}

	protected override void OnShowStart()
	{
		// Asks for the candidate list on every show; the reply arrives as 好友_推荐.
		NetworkFactory.SendOperationEvent(OperationEventCode.好友_备选推荐);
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
	/// Sends selectedId as it is, which stays ObjectId.Empty until a player is picked and keeps the
	/// last pick after the list is rebuilt.
	/// </summary>
	public void 申请添加好友()
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.好友_申请添加, selectedId);
	}

	#region Event
	/// <summary>
	/// 选中推荐玩家
	/// </summary>
	/// <param name="vm"></param>
	protected void OnClickItem(ItemViewModel vm)
	{
		foreach (var item in ViewModelList)
		{
			item.Selected = false;
		}
		vm.Selected = true;
		selectedId = vm.Id;
		SelectedName = vm.Name;
		SelectedSprite = vm.Sprite;
		ModelName = vm.ModelName;
		HasSelectedItem = true;
	}

	/// <summary>
	/// Each reply replaces the whole list and clears the visible selection; selectedId is not
	/// reset.
	/// </summary>
	public void 好友_推荐(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte)1, out IList list);
		ViewModelList.Clear();
		HasSelectedItem = false;
		foreach (Dictionary<byte, object> dic in list)
		{
			// Key order differs from friend list entries: id 1, character 2, name 3, level 4; the
			// casts throw on a missing key or a wrong type.
			var playerId = (ObjectId)dic[(byte)1];
			var characterId = (byte)dic[(byte)2];
			var name = (string)dic[(byte)3];
			var level = (int)dic[(byte)4];
			var vm = new ItemViewModel(playerId);
			// An unknown character id gives a null meta, and reading ModelMeta then throws.
			var meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterId);
			var model = meta.ModelMeta;

			vm.Name = name;
			vm.Level = level;
			vm.Sprite = model.IconPrefab;
			vm.Meta = meta;
			vm.ModelName = meta.ModelMeta.Name;
			vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
			ViewModelList.Add(vm);
		}
		Debug.LogFormat("共推荐了 {0} 个玩家", ViewModelList.Count);
	}
	#endregion

	public void ShowAddFriend()
	{

	}

	#region Class
	public class ItemViewModel : BindableObject
	{
		public ObjectId Id;
		public CharacterObject Meta;
		public ItemViewModel(ObjectId id)
		{
			Id = id;
		}

		string _name;
		string _desc;
		string _sprite;
		string _modelName;
		int _stage;
		int _level;
		ICommand _clickCommand;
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
		public string ModelName
		{
			get { return _modelName; }
			set { SetProperty(ref _modelName, value); }
		}
		public int Stage
		{
			get { return _stage; }
			set { SetProperty(ref _stage, value); }
		}
		public int Level
		{
			get { return _level; }
			set { SetProperty(ref _level, value); }
		}

		public ICommand ClickCommand
		{
			get { return _clickCommand; }
			set { SetProperty(ref _clickCommand, value); }
		}
		public bool Selected
		{
			get { return _selected; }
			set { SetProperty(ref _selected, value); }
		}
	}
	#endregion
}
