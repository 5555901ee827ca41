/*
 * Shows the NPC menu panel when the server sends an OpenUI event, and hides it when the hero walks
 * away or a different map loads. OnOpenNpcMenu reads the model id, name, text and a list of item
 * dictionaries, and rebuilds ItemList through ShowMenu. It then records the hero's position and
 * map id as the reference point. Each item's click command sends ClickNpcMenuItem with that item's
 * activity type id and code, then hides the panel. currentMapId stays 0 until a menu has opened,
 * and both hide checks do nothing while it is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Other.Components.Map.Scripts;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_NPC交互面板 : BaseViewModel<视图_NPC交互面板>
{
	/// <summary>
	/// Wraps one deserialized menu entry for binding. Only the title is copied in, and ShowMenu
	/// assigns the click command afterwards.
	/// </summary>
	public class ItemViewModel : BindableObject
	{
		public ItemViewModel(NpcMenuItem item)
		{
			Title = item.Title;
		}

		private string _title;
		private ICommand _clickCommand;

		public ICommand ClickCommand
		{
			get { return _clickCommand; }
			set { SetProperty(ref _clickCommand, value); }
		}

		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value); }
		}
	}

	private string _npcName;
	private string _content;
	private string _sprite;
	private byte currentMapId;

	public ObservableList<ItemViewModel> ItemList { get; set; } = new ObservableList<ItemViewModel>();
	public string NpcName
	{
		get { return _npcName; }
		set { SetProperty(ref _npcName, value); }
	}

	public string Content
	{
		get { return _content; }
		set { SetProperty(ref _content, value); }
	}

	public string Sprite
	{
		get { return _sprite; }
		set { SetProperty(ref _sprite, value); }
	}

	private Vector3 currentPosition = Vector3.zero;

	private void OnEnable()
	{
		NetworkFactory.AddEventListener(EventCode.OpenUI, OnOpenNpcMenu);
		NetworkFactory.AddSubEventListener(SubEventCode.MapLoad, On加载地图);
		HeroManager.OnHeroPositionChanged += OnHeroPositionChanged;
	}

	private void OnDisable()
	{
		NetworkFactory.RemoveEventListener(EventCode.OpenUI, OnOpenNpcMenu);
		NetworkFactory.RemoveSubEventListener(SubEventCode.MapLoad, On加载地图);
		HeroManager.OnHeroPositionChanged -= OnHeroPositionChanged;
	}

	/// <summary>
	/// Hides once the hero is 5 or more units from the opening point on X or on Y. For example,
	/// opening at x=10 and moving to x=15.2 hides the panel, while x=14.9 does not. The reference
	/// point is not reset on hide, so later moves just find the view already hidden.
	/// </summary>
	private void OnHeroPositionChanged(Vector p)
	{
		if (currentMapId == 0) {
			return;
		}
		if (Math.Abs(p.X - currentPosition.x) >= 5 ||
		    Math.Abs(p.Y - currentPosition.y) >= 5) {
			if (View.IsVisible) {
				View.Hide();
			}
		}
	}

	/// <summary>
	/// Hides only when the loaded map differs from the map recorded when the menu opened.
	/// </summary>
	private void On加载地图(EventData response)
	{
		if (currentMapId == 0) {
			return;
		}
		GameUtils.TryReadDic(response.Parameters, 1, out byte mapId);
		if (mapId != currentMapId && View.IsVisible) {
			View.Hide();
		}
	}

	/// <summary>
	/// Position and map are captured after ShowMenu, from the hero's bound transform and
	/// MapManager's current map meta.
	/// </summary>
	private void OnOpenNpcMenu(EventData eventData)
	{
		GameUtils.TryReadDic(eventData.Parameters, 1, out short modelId);
		GameUtils.TryReadDic(eventData.Parameters, 2, out string npcName);
		GameUtils.TryReadDic(eventData.Parameters, 3, out string content);
		GameUtils.TryReadDic(eventData.Parameters, 10, out System.Collections.IList list);
		var dics = list.Cast<Dictionary<byte, object>>().ToList();
		ShowMenu(modelId, npcName, content, dics);
		currentPosition = HeroManager.Instance.ViewModel.MyBinder.transform.position;
		currentMapId = MapManager.Meta.Id;
	}

	/// <summary>
	/// ItemList is cleared before refilling so entries from a previous NPC never remain. Each
	/// lambda captures its own menuItem because the variable is declared inside the loop body.
	/// </summary>
	protected void ShowMenu(short modelId, string npcName, string content, List<Dictionary<byte, object>> data)
	{
		var model = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
		Sprite = model.IconPrefab;
		NpcName = npcName;
		Content = content;
		ItemList.Clear();
		foreach (var da in data) {
			var menuItem = new NpcMenuItem();
			NetworkDataContract<NpcMenuItem>.Deserialize(da, menuItem);
			var vm = new ItemViewModel(menuItem);
			vm.ClickCommand = new DelegateCommand(() => { OnClickItem(menuItem); });
			ItemList.Add(vm);
		}

		View.Show();
	}

	/// <summary>
	/// Sends only the item's ActivityTypeId and Code to the server, then closes the panel.
	/// </summary>
	private void OnClickItem(NpcMenuItem item)
	{
		Debug.LogFormat("you clicked npc menu item");
		var dic = NetworkDataContract<NpcMenuItem>.Serialize(item);
		NetworkFactory.SendOperationEvent(OperationEventCode.ClickNpcMenuItem, item.ActivityTypeId, item.Code);
		View.Hide();
	}

	protected override void OnStart()
	{
		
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
}
