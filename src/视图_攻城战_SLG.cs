/*
 * Drives a data-bound screen by keeping observable lists of buildings, map tiles, outgoing
 * formations, incoming personal and faction attacks, official positions and past kings. Server
 * sub-events that OnEnable subscribes, and OnDisable removes, fill these lists. User actions such
 * as tab clicks, swipes and item clicks only send operation events, and the results come back
 * later through those same handlers rather than as return values. OnStart builds the fixed pool of
 * tile items that 更新区域 relabels with coordinates, and starts a one-second coroutine that advances
 * every formation's progress and every building's countdown. Currency arrives as text for binding
 * and is also copied into static integers that other code can read without the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

/// <summary>
/// Every bindable setter here goes through SetProperty with the property name as a string, so a
/// renamed property must keep that string in step or bound views stop receiving change notices.
/// </summary>
public class 视图_攻城战_SLG : BaseViewModel<视图_攻城战_SLG>
{
	/// <summary>
	/// Mirrors PersonalAttackedFormationList.Count; each handler that changes that list writes it
	/// again afterwards so a bound counter follows along.
	/// </summary>
	private int _personalAttackedAmount;

	/// <summary>
	/// Mirrors FactionAttackedFormationList.Count in the same way, updated by the full refresh and
	/// by the faction add, update and delete handlers.
	/// </summary>
	private int _factionAttackedAmount;
	
	public int PersonalAttackedAmount
	{
		get
		{
			return _personalAttackedAmount;
		}
		set
		{
			SetProperty<int>(ref _personalAttackedAmount, value, "PersonalAttackedAmount");
		}
	}
	
	public int FactionAttackedAmount
	{
		get
		{
			return _factionAttackedAmount;
		}
		set
		{
			SetProperty<int>(ref _factionAttackedAmount, value, "FactionAttackedAmount");
		}
	}

	/// <summary>
	/// Static, so any code can block the four swipe methods without holding the instance;
	/// OnShowStart sets it back to true each time the view starts showing.
	/// </summary>
	public static bool EnableDrag = true;
	
	/// <summary>
	/// Each registration here has a matching removal in OnDisable with the same delegate; adding a
	/// handler in one place without the other leaves it firing while the object is disabled or
	/// registered twice on re-enable.
	/// </summary>
	private void OnEnable()
	{
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_城内信息, OnSLG_城内信息);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_主城迁移成功, OnSLG_主城迁移成功);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_更新出征队列, OnSLG_更新出征队列);
		NetworkFactory.AddSubEventListener(SubEventCode.货币_更新, 货币_更新);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_建筑物更新, OnSLG_建筑物更新);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_地块更新, OnSLG_地块更新);
		Message.AddListener<BattleStartMessage>(OnBattleStartMessage);
		Message.AddListener<BattleEndMessage>(OnBattleEndMessage);
		
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_出征队列_增加, OnSLG_出征队列_增加);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_出征队列_删除, OnSLG_出征队列_删除);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_出征队列_更新, OnSLG_出征队列_更新);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_个人受攻击队列_增加, OnSLG_个人受攻击队列_增加);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_个人受攻击队列_删除, OnSLG_个人受攻击队列_删除);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_个人受攻击队列_更新, OnSLG_个人受攻击队列_更新);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_帮派受攻击队列_增加, OnSLG_帮派受攻击队列_增加);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_帮派受攻击队列_删除, OnSLG_帮派受攻击队列_删除);
		NetworkFactory.AddSubEventListener(SubEventCode.SLG_帮派受攻击队列_更新, OnSLG_帮派受攻击队列_更新);
		NetworkFactory.AddSubEventListener(SubEventCode.攻城战_王城信息, On攻城战_王城信息);
		NetworkFactory.AddSubEventListener(SubEventCode.攻城战_历届国王, On攻城战_历届国王);
		NetworkFactory.AddSubEventListener(SubEventCode.攻城战_分配官职_人员列表, On攻城战_分配官职_人员列表);
		NetworkFactory.AddSubEventListener(SubEventCode.攻城战_领取奖励, On攻城战_领取奖励);
		
	}
	
	/// <summary>
	/// Applies a single-tile change pushed by the server to the tile item that currently shows
	/// those coordinates.
	/// </summary>
	private void OnSLG_地块更新(EventData response)
	{
		Debug.LogFormat("收到了地块更新");
		Dictionary<byte, object> dict;
		// The tile data sits in a nested dictionary under key 1 rather than directly in
		// Parameters.
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out dict);
		LandInfo landInfo = new LandInfo();
		NetworkDataContract<LandInfo>.Deserialize(dict, landInfo);

		// Only tiles on the currently shown region exist in CityList, so an update for a tile
		// elsewhere matches nothing and is dropped.
		var one = CityList.FirstOrDefault(p => p.Lv.X == landInfo.Lv.X && p.Lv.Y == landInfo.Lv.Y);
		one?.UpdateLandInfo(landInfo);

	}

	/// <summary>
	/// Must stay the exact mirror of OnEnable so that no handler outlives the enabled state.
	/// </summary>
	private void OnDisable()
	{
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_城内信息, OnSLG_城内信息);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_主城迁移成功, OnSLG_主城迁移成功);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_更新出征队列, OnSLG_更新出征队列);
		NetworkFactory.RemoveSubEventListener(SubEventCode.货币_更新, 货币_更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_建筑物更新, OnSLG_建筑物更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_地块更新, OnSLG_地块更新);

		Message.RemoveListener<BattleStartMessage>(OnBattleStartMessage);
		Message.RemoveListener<BattleEndMessage>(OnBattleEndMessage);
		
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_出征队列_增加, OnSLG_出征队列_增加);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_出征队列_删除, OnSLG_出征队列_删除);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_出征队列_更新, OnSLG_出征队列_更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_个人受攻击队列_增加, OnSLG_个人受攻击队列_增加);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_个人受攻击队列_删除, OnSLG_个人受攻击队列_删除);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_个人受攻击队列_更新, OnSLG_个人受攻击队列_更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_帮派受攻击队列_增加, OnSLG_帮派受攻击队列_增加);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_帮派受攻击队列_删除, OnSLG_帮派受攻击队列_删除);
		NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_帮派受攻击队列_更新, OnSLG_帮派受攻击队列_更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_王城信息, On攻城战_王城信息);
		NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_历届国王, On攻城战_历届国王);
		NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_分配官职_人员列表, On攻城战_分配官职_人员列表);
		NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_领取奖励, On攻城战_领取奖励);
	}

	/// <summary>
	/// Remembers whether this view was visible when a battle began, so the battle-end handler knows
	/// whether to bring it back.
	/// </summary>
	private bool isShowBeforeBattle = false;

	/// <summary>
	/// A battle starting while the view is shown switches the 攻城战 graph to its "default" node and
	/// records that the view must be restored; a hidden view is left alone.
	/// </summary>
	private void OnBattleStartMessage(BattleStartMessage message)
	{
		if (!View.IsHidden)
		{
			isShowBeforeBattle = true;
			GraphNodeLoader.LoadNode("攻城战","default");
		}
	}

	/// <summary>
	/// Restores the "SLG" node only if the start handler hid it, then clears the flag so a later
	/// battle that began while hidden does not reopen the view.
	/// </summary>
	private void OnBattleEndMessage(BattleEndMessage message)
	{
		if (isShowBeforeBattle)
		{
			GraphNodeLoader.LoadNode("攻城战","SLG");
		}
		isShowBeforeBattle = false;
	}
	
	/// <summary>
	/// Refreshes the status and countdown of a building the list already holds.
	/// </summary>
	private void OnSLG_建筑物更新(EventData response)
	{
		BuildingInfo buildInfo = new BuildingInfo();
		// Unlike the tile update, the building fields are read directly from Parameters, not from
		// a nested dictionary.
		NetworkDataContract<BuildingInfo>.Deserialize(response.Parameters, buildInfo);

		// A building id that is not in the list is ignored. Meta stays the entry looked up when
		// the item was added, so only status, countdown and level change here.
		var one = BuildingList.FirstOrDefault(p => p.Meta.BuildingId == buildInfo.BuildingId);
		if (one != null)
		{
			UpdateBuilding(one, buildInfo);
		}
	}

	/// <summary>
	/// Replaces all six currency amounts at once from a single currency payload.
	/// </summary>
	private void 货币_更新(EventData response)
	{
		CurrencyEntity info = new CurrencyEntity();
		NetworkDataContract<CurrencyEntity>.Deserialize(response.Parameters, info);
		
		Wood = info.Wood.ToString();
		Iron = info.Iron.ToString();
		Mine = info.Mine.ToString();
		Grain = info.Grain.ToString();
		Soldier = info.Soldier.ToString();
		Crystal = info.Crystal.ToString();

		// The static integer copies keep the same amounts readable for comparisons by code that
		// only has the type, while the string properties feed the bindings.
		WoodValue = info.Wood;
		IronValue = info.Iron;
		MineValue = info.Mine;
		GrainValue = info.Grain;
		SoldierValue = info.Soldier;
		CrystalValue = info.Crystal;
	}
	
	/// <summary>
	/// Full replacement of all three formation lists. The payload carries outgoing formations under
	/// key 1, personal incoming attacks under key 2 and faction incoming attacks under key 3.
	/// </summary>
	private void OnSLG_更新出征队列(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out IList formationList);
		GameUtils.TryReadDic(response.Parameters, (byte) 2, out IList personal);
		GameUtils.TryReadDic(response.Parameters, (byte) 3, out IList faction);
		
		Debug.LogFormat("SLG队列 全量刷新:{0},{1},{2}",formationList.Count,personal.Count,faction.Count);

		// Clearing before rebuilding means the result holds exactly the server's entries; unlike
		// the single-add handlers, no duplicate check is made inside a payload.
		FormationList.Clear();
		PersonalAttackedFormationList.Clear();
		FactionAttackedFormationList.Clear();
		
		foreach (Dictionary<byte,object> obj in formationList)
		{
			FormationHeaderInfo info = new FormationHeaderInfo();
			NetworkDataContract<FormationHeaderInfo>.Deserialize(obj, info);
			AddFormationToList(FormationList, info);
		}

		foreach (Dictionary<byte,object> obj in personal)
		{
			FormationHeaderInfo info = new FormationHeaderInfo();
			NetworkDataContract<FormationHeaderInfo>.Deserialize(obj, info);
			AddFormationToList(PersonalAttackedFormationList, info);
		}
		
		foreach (Dictionary<byte,object> obj in faction)
		{
			FormationHeaderInfo info = new FormationHeaderInfo();
			NetworkDataContract<FormationHeaderInfo>.Deserialize(obj, info);
			AddFormationToList(FactionAttackedFormationList, info);
		}
		
		// Counts are written once after the rebuild instead of per item, so bindings see a single
		// change for each counter.
		PersonalAttackedAmount = PersonalAttackedFormationList.Count;
		FactionAttackedAmount = FactionAttackedFormationList.Count;
	}

	/// <summary>
	/// Builds one formation row and appends it. Every list in this class creates rows through here,
	/// so all rows get the same commands and title format.
	/// </summary>
	private void AddFormationToList(ObservableList<FormationItemViewModel> vmList,FormationHeaderInfo formationInfo)
	{
		var vm = new FormationItemViewModel(formationInfo.FormationId,formationInfo.TotalSecond, formationInfo.PastSecond);
		// UpdateProgress fills ProgressBar and RemainTime from the server values and also advances
		// PastSecond by one, so a new row starts a second ahead of the received value.
		vm.UpdateProgress();
		vm.Title = $"{formationInfo.FormationAction} {formationInfo.FormationStatus}";
		vm.FormationStatus = formationInfo.FormationStatus;
		vm.FormationAction = formationInfo.FormationAction;
		vm.ResourceType = formationInfo.ResourceType;
		// Each lambda captures its own vm local, so every row's click, speed-up and retreat
		// commands act on that row's FormationId.
		vm.ClickCommand = new DelegateCommand(() => OnClickFormation(vm));
		vm.SpeedCommand = new DelegateCommand(() => OnFormationSpeedCommand(vm));
		vm.BackCommand = new DelegateCommand(() => OnFormationBackCommand(vm));
		vmList.Add(vm);
	}

	/// <summary>
	/// Copies new timing and status onto the row with the same FormationId in the given list; an
	/// unknown id is a no-op and notifies nobody.
	/// </summary>
	private void UpdateFormation(ObservableList<FormationItemViewModel> vmList, FormationHeaderInfo formationInfo)
	{
		var vm = vmList.FirstOrDefault(p => p.FormationId == formationInfo.FormationId);
		if (vm == null)
		{
			return;
		}
		
		GameLog.Info("出征队列更新 {0},{1}",formationInfo.FormationId,formationInfo.FormationStatus);
		// Overwriting TotalSecond and PastSecond with server values discards any drift the local
		// one-second counting built up since the last update.
		vm.TotalSecond = formationInfo.TotalSecond;
		vm.PastSecond = formationInfo.PastSecond;
		vm.FormationStatus = formationInfo.FormationStatus;
		vm.UpdateProgress();
		vm.Title = $"{formationInfo.FormationAction} {formationInfo.FormationStatus}";

		// The detail and speed-up views are told about the change so they can refresh if they show
		// this formation; both are reached through their shared Instance.
		BaseViewModel<视图_SLG_队列详情>.Instance.OnFormationUpdated(formationInfo.FormationId);
		BaseViewModel<视图_SLG_队列加速>.Instance.OnFormationUpdated(formationInfo);
	}


	/// <summary>
	/// Appends a new outgoing formation unless a row with that FormationId already exists, so a
	/// repeated add after a full refresh is harmless.
	/// </summary>
	private void OnSLG_出征队列_增加(EventData response)
	{
		FormationHeaderInfo formationInfo = new FormationHeaderInfo();
		NetworkDataContract<FormationHeaderInfo>.Deserialize(response.Parameters, formationInfo);
		Debug.LogFormat("增加出征队列:" + formationInfo.FormationId);

		var one = FormationList.FirstOrDefault(p => p.FormationId == formationInfo.FormationId);
		if (one != null)
		{
			return;
		}
		AddFormationToList(FormationList, formationInfo);
	}
	
	/// <summary>
	/// Outgoing updates carry the formation fields directly in Parameters.
	/// </summary>
	private void OnSLG_出征队列_更新(EventData response)
	{
		FormationHeaderInfo formationInfo = new FormationHeaderInfo();
		NetworkDataContract<FormationHeaderInfo>.Deserialize(response.Parameters, formationInfo);
		UpdateFormation(FormationList, formationInfo);
	}
	
	/// <summary>
	/// Deletion carries only the ObjectId under key 1; an id that no longer exists leaves the list
	/// unchanged.
	/// </summary>
	private void OnSLG_出征队列_删除(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out ObjectId formationId);
		var one = FormationList.FirstOrDefault(p => p.FormationId == formationId);
		if (one != null)
		{
			FormationList.Remove(one);
		}
	}
	
	/// <summary>
	/// Faction updates wrap the formation in a nested dictionary under key 1, while personal
	/// updates read the fields from Parameters directly.
	/// </summary>
	private void OnSLG_帮派受攻击队列_更新(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out Dictionary<byte,object> dict);
		FormationHeaderInfo formationInfo = new FormationHeaderInfo();
		NetworkDataContract<FormationHeaderInfo>.Deserialize(dict, formationInfo);
		UpdateFormation(FactionAttackedFormationList, formationInfo);

		// The count is written again even though an update cannot change the list length, keeping
		// every faction handler's ending the same.
		FactionAttackedAmount = FactionAttackedFormationList.Count;
	}
	
	private void OnSLG_帮派受攻击队列_删除(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out ObjectId formationId);
		var one = FactionAttackedFormationList.FirstOrDefault(p => p.FormationId == formationId);
		if (one != null)
		{
			FactionAttackedFormationList.Remove(one);
		}
		
		FactionAttackedAmount = FactionAttackedFormationList.Count;
	}
	
	/// <summary>
	/// Faction add, with the same nested-dictionary layout as the faction update and the same
	/// duplicate check as the outgoing add.
	/// </summary>
	private void OnSLG_帮派受攻击队列_增加(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out Dictionary<byte,object> dict);
		FormationHeaderInfo formationInfo = new FormationHeaderInfo();
		NetworkDataContract<FormationHeaderInfo>.Deserialize(dict, formationInfo);

		var one = FactionAttackedFormationList.FirstOrDefault(p => p.FormationId == formationInfo.FormationId);
		if (one != null)
		{
			return;
		}
		AddFormationToList(FactionAttackedFormationList, formationInfo);
		FactionAttackedAmount = FactionAttackedFormationList.Count;
	}

	/// <summary>
	/// Personal attack update, read from top-level Parameters, then the counter is written again.
	/// </summary>
	private void OnSLG_个人受攻击队列_更新(EventData response)
	{
		FormationHeaderInfo formationInfo = new FormationHeaderInfo();
		NetworkDataContract<FormationHeaderInfo>.Deserialize(response.Parameters, formationInfo);
		UpdateFormation(PersonalAttackedFormationList, formationInfo);
		
		PersonalAttackedAmount = PersonalAttackedFormationList.Count;
	}
	
	private void OnSLG_个人受攻击队列_删除(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out ObjectId formationId);
		var one = PersonalAttackedFormationList.FirstOrDefault(p => p.FormationId == formationId);
		if (one != null)
		{
			PersonalAttackedFormationList.Remove(one);
		}
		
		PersonalAttackedAmount = PersonalAttackedFormationList.Count;
	}
	
	/// <summary>
	/// Personal attack add; an existing FormationId returns early, before the counter is touched.
	/// </summary>
	private void OnSLG_个人受攻击队列_增加(EventData response)
	{
		FormationHeaderInfo formationInfo = new FormationHeaderInfo();
		NetworkDataContract<FormationHeaderInfo>.Deserialize(response.Parameters, formationInfo);
		Debug.LogFormat("增加出征队列:" + formationInfo.FormationId);

		var one = PersonalAttackedFormationList.FirstOrDefault(p => p.FormationId == formationInfo.FormationId);
		if (one != null)
		{
			return;
		}
		
		AddFormationToList(PersonalAttackedFormationList, formationInfo);
		
		PersonalAttackedAmount = PersonalAttackedFormationList.Count;
	}


	/// <summary>
	/// Requests a speed-up for this formation; the new timing arrives later through the update
	/// handlers.
	/// </summary>
	private void OnFormationSpeedCommand(FormationItemViewModel vm)
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.SLG_出征队列加速, new object[] {vm.FormationId});
	}
	
	/// <summary>
	/// Requests a retreat, sending the formation id together with a fixed byte argument that the
	/// server expects as the second element.
	/// </summary>
	private void OnFormationBackCommand(FormationItemViewModel vm)
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.SLG_出征队列撤退, new object[] {vm.FormationId,(byte)8});
	}
	
	/// <summary>
	/// Asks the server for this formation's details; the reply is handled outside this class.
	/// </summary>
	private void OnClickFormation(FormationItemViewModel vm)
	{
		Debug.LogFormat("你点击了出征队列:" + vm.FormationId);
		NetworkFactory.SendOperationEvent(OperationEventCode.SLG_申请出征队列详细, new object[] {vm.FormationId});
	}

	/// <summary>
	/// Chooses which formation list tab is shown; set through ClickFormationPageTab.
	/// </summary>
	public SLGFormationPageTab FormationPageTab
	{
		get
		{
			return _formationPageTab;
		}
		set
		{
			SetProperty<SLGFormationPageTab>(ref _formationPageTab, value, "FormationPageTab");
		}
	}
	
	/// <summary>
	/// Position of the player's main city. The inner-city info and relocation handlers write it,
	/// and the outer-map tab opens the region that contains it.
	/// </summary>
	private LandVector masterLv;
	private void OnSLG_主城迁移成功(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out LandVector lv);
		masterLv = lv;
	}
	
	/// <summary>
	/// Reply to an outer-map request. Key 1 is the region and key 2 the list of occupied tiles in
	/// it.
	/// </summary>
	private void OnSLG_城外信息(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out LandRegion landRegion);
		GameUtils.TryReadDic(response.Parameters, (byte) 2, out IList ilist);

		// sendRequest is false because this is already the server's answer; sending again would
		// make the reply trigger another request for the same region.
		更新区域(landRegion,false);

		// Every tile is reset to the empty state first, so tiles absent from the reply show as
		// empty land instead of keeping data from the previous region.
		foreach (LandItemViewModel vm in CityList)
		{
			vm.Reset();
		}
		
		foreach (Dictionary<byte, object> dict in ilist)
		{
			LandInfo info = new LandInfo();
			NetworkDataContract<LandInfo>.Deserialize(dict, info);
			var one = CityList.FirstOrDefault(p => p.Lv.X == info.Lv.X && p.Lv.Y == info.Lv.Y);
			one?.UpdateLandInfo(info);
		}
		
	}

	/// <summary>
	/// Each of the four swipe methods works only on the outer-map tab and only while EnableDrag is
	/// set. It moves the region by one step and lets 更新区域 clamp the result and request it.
	/// </summary>
	public void 向上滑动()
	{
		if (PageTab != SLGPageTab.城外)
		{
			return;
		}
		
		if(!EnableDrag)
		{
			return;
		}
		
		// Moves to RegionY − 1. At the edge, RegionY 1 gives (byte)0, which 更新区域 clamps back to 1,
		// so the same region is requested again.
		LandRegion landRegion = new LandRegion(CurrentLandRegion.RegionX, (byte)(CurrentLandRegion.RegionY-1));
		更新区域(landRegion);
	}

	public void 向下滑动()
	{
		if (PageTab != SLGPageTab.城外)
		{
			return;
		}
		
		if(!EnableDrag)
		{
			return;
		}
		
		LandRegion landRegion = new LandRegion(CurrentLandRegion.RegionX, (byte)(CurrentLandRegion.RegionY+1));
		更新区域(landRegion);
	}

	public void 向左滑动()
	{
		if (PageTab != SLGPageTab.城外)
		{
			return;
		}
		
		if(!EnableDrag)
		{
			return;
		}
		
		// This swipe steps RegionX up by one, and the opposite swipe steps it down; the byte casts
		// wrap only below zero, and 更新区域 clamps any out-of-range result.
		LandRegion landRegion = new LandRegion((byte)(CurrentLandRegion.RegionX+1), CurrentLandRegion.RegionY);
		更新区域(landRegion);
	}

	public void 向右滑动()
	{
		if (PageTab != SLGPageTab.城外)
		{
			return;
		}
		
		if(!EnableDrag)
		{
			return;
		}
		
		LandRegion landRegion = new LandRegion((byte)(CurrentLandRegion.RegionX-1), CurrentLandRegion.RegionY);
		更新区域(landRegion);
	}
	
	/// <summary>
	/// Reply with the main city position under key 1 and the building list under key 2. The
	/// building list is rebuilt from scratch.
	/// </summary>
	private void OnSLG_城内信息(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out LandVector lv);
		GameUtils.TryReadDic(response.Parameters, (byte) 2, out IList buildList);
		
		this.masterLv = lv;

		BuildingList.Clear();

		foreach (Dictionary<byte, object> dict in buildList)
		{
			BuildingInfo info = new BuildingInfo();
			NetworkDataContract<BuildingInfo>.Deserialize(dict, info);
			
			AddBuilding(info);
		}
		
		// Sorting by the building's Meta.OrderId gives a fixed display order no matter how the
		// server ordered the list.
		BuildingList.Sort((x, y) => x.Meta.OrderId.CompareTo(y.Meta.OrderId));
	}

	/// <summary>
	/// A fixed pool of tile items created once in OnStart. Region changes reassign their
	/// coordinates instead of creating new items, so the bound views keep the same objects.
	/// </summary>
	public ObservableList<LandItemViewModel> CityList { get; } = new ObservableList<LandItemViewModel>();
	public ObservableList<BuildingItemViewModel> BuildingList { get; } = new ObservableList<BuildingItemViewModel>();
	public ObservableList<FormationItemViewModel> FormationList { get; } = new ObservableList<FormationItemViewModel>();

	public ObservableList<FormationItemViewModel> PersonalAttackedFormationList { get; } = new ObservableList<FormationItemViewModel>();
	public ObservableList<FormationItemViewModel> FactionAttackedFormationList { get; } = new ObservableList<FormationItemViewModel>();

	/// <summary>
	/// The map starts on region (1,1) until the outer-map tab opens the main city's region.
	/// </summary>
	private LandRegion _currentLandRegion = new LandRegion(1,1);
	
	public LandRegion CurrentLandRegion
	{
		get { return _currentLandRegion; }
		set
		{
			SetProperty<LandRegion>(ref _currentLandRegion, value, "CurrentLandRegion");
		}
	}

	private SLGPageTab _pageTab;
	
	/// <summary>
	/// Clamps the region to the map bounds, stores it, relabels every pooled tile with the
	/// coordinates of that region and, unless told otherwise, asks the server for the region's
	/// contents.
	/// </summary>
	private void 更新区域(LandRegion landRegion,bool sendRequest = true)
	{
		// RegionX is limited to 1..LandVector.RegionBNumber and RegionY to
		// 1..LandVector.RegionANumber. For example, a RegionX of 0 becomes 1 and one past
		// RegionBNumber becomes RegionBNumber.
		if (landRegion.RegionX < 1)
		{
			landRegion.RegionX = 1;
		}else if (landRegion.RegionX > LandVector.RegionBNumber)
		{
			landRegion.RegionX = LandVector.RegionBNumber;
		}
		else
		{
			landRegion.RegionX = (byte)(landRegion.RegionX);
		}

		if (landRegion.RegionY < 1)
		{
			landRegion.RegionY = 1;
		}else if (landRegion.RegionY > LandVector.RegionANumber)
		{
			landRegion.RegionY = LandVector.RegionANumber;
		}
		else
		{
			landRegion.RegionY = (byte)(landRegion.RegionY);
		}
		
		// Assigned after clamping so that the request below and the bound view both see the
		// corrected region.
		CurrentLandRegion = landRegion;

		// Regions are 1-based blocks of RowInRegion rows and ColumnInRegion columns. For RegionY 2
		// the rows run from RowInRegion up to 2·RowInRegion − 1, and for RegionX 1 the columns run
		// from 0 to ColumnInRegion − 1.
		var minY = (landRegion.RegionY - 1) * LandVector.RowInRegion;
		var maxY = landRegion.RegionY * LandVector.RowInRegion - 1;

		var minX = (landRegion.RegionX - 1) * LandVector.ColumnInRegion;
		var maxX = landRegion.RegionX * LandVector.ColumnInRegion - 1;

		int idx = 0;
		// Rows are filled from the highest y down, each left to right, so the first pooled item
		// gets the top-left tile. CityList must hold at least RowInRegion × ColumnInRegion items
		// or the indexer throws.
		for (int y = maxY; y >= minY; --y)
		{
			for (int x = minX; x <= maxX; x++)
			{
				CityList[idx].Lv = new LandVector((short)(x), (short)(y));
				idx++;
			}
		}
		
		
		
		// The reply arrives in OnSLG_城外信息, which fills the tiles that were just labelled here.
		if (sendRequest)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.SLG_城外信息, new object[] {CurrentLandRegion});
		}
	}

	/// <summary>
	/// After a reward claim, re-running the current tab's click resends that tab's request so its
	/// data reflects the claim.
	/// </summary>
	private void On攻城战_领取奖励(EventData response)
	{
		ClickPageTab(PageTab.ToString());
	}

	public void 查看排名()
	{
		视图_排行榜.Show(视图_排行榜.RankTypeCode.帮战积分榜);
	}

	/// <summary>
	/// Tab names come from the UI as strings; a name that is not an SLGFormationPageTab member
	/// falls back to 个人.
	/// </summary>
	public void ClickFormationPageTab(string tabName)
	{
		if(Enum.TryParse(tabName, out SLGFormationPageTab 出征))
		{
			FormationPageTab = 出征;
		}
		else
		{
			FormationPageTab = SLGFormationPageTab.个人;
		}
	}
	
	/// <summary>
	/// Selects a page tab by name and sends the request that loads its data; an unknown name falls
	/// back to 城内. Enum.TryParse also accepts numeric strings, so "1" selects 城外.
	/// </summary>
	public void ClickPageTab(string tabName)
	{
		if(Enum.TryParse(tabName, out SLGPageTab 城内))
		{
			PageTab = 城内;
		}
		else
		{
			PageTab = SLGPageTab.城内;
		}

		if (PageTab == SLGPageTab.城内)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.SLG_申请城内信息);
		}
		else if (PageTab == SLGPageTab.城外)
		{
			// The outer map opens on the region that contains the main city rather than the last
			// viewed one.
			更新区域(masterLv.Region);
		}else if (PageTab == SLGPageTab.战报)
		{
			// 战报 and 王城 both send the same log request and differ only in the byte argument, 1 or
			// 2.
			NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_请求帮派日志, new object[]
			{
				(byte)1,
			});
		}else if (PageTab == SLGPageTab.王城)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_请求帮派日志, new object[]
			{
				(byte)2,
			});
		}
		else if (PageTab == SLGPageTab.分配官职_帮派成员列表)
		{
			// The two assignment tabs send the same member-list request with byte 0 or 1; the
			// reply lands in On攻城战_分配官职_人员列表 either way.
			NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_请求分配官职人员列表, new object[]
			{
				(byte)0,
			});
		}
		else if (PageTab == SLGPageTab.分配官职_全服前50)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_请求分配官职人员列表, new object[]
			{
				(byte)1,
			});
		}
		else if (PageTab == SLGPageTab.历届国王)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_请求历届国王);
		}
	}
	
	/// <summary>
	/// Members are matched by name in ClickPageTab and turned back into names by ToString in
	/// OnClickAssign and On攻城战_领取奖励, so renaming a member changes the tab string the UI must send.
	/// </summary>
	public enum SLGPageTab : byte
	{
		城内,
		城外,
		战报,
		王城,
		历届国王,
		分配官职_帮派成员列表,
		分配官职_全服前50,
	}
	
	public enum SLGFormationPageTab : byte
	{
		出征,
		个人,
		帮派,
	}
	

	/// <summary>
	/// Runs once: requests inner-city data, starts the countdown coroutine on the FixedUpdate
	/// segment and builds the tile pool that 更新区域 indexes into.
	/// </summary>
	protected override void OnStart()
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.SLG_申请城内信息);
		Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);

		// The pool size sets the upper limit on tiles per region that 更新区域 can fill.
		for (int i = 0; i < 20; i++)
		{
			var vm = new LandItemViewModel();
			vm.ClickCommand = new DelegateCommand(()=>OnClickLandItem(vm));
			CityList.Add(vm);
		}
	}

	private void OnClickLandItem(LandItemViewModel vm)
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.SLG_城外请求地块详细,new object[]{vm.Lv});
	}

	/// <summary>
	/// Endless one-second loop that advances local timers between server updates; it ends only when
	/// the coroutine is killed.
	/// </summary>
	private IEnumerator<float> CountDown()
	{
		while (true)
		{
			yield return Timing.WaitForSeconds(1f);

			// Each UpdateProgress call advances PastSecond by one, so one call per second keeps
			// the formation timers in real time.
			foreach (FormationItemViewModel vm in FormationList)
			{
				vm.UpdateProgress();
			}
			
			foreach (FormationItemViewModel vm in PersonalAttackedFormationList)
			{
				vm.UpdateProgress();
			}
			
			foreach (FormationItemViewModel vm in FactionAttackedFormationList)
			{
				vm.UpdateProgress();
			}

			// Buildings are ticked over a copied array, so the list can change during the loop
			// without breaking enumeration.
			var array = BuildingList.ToArray();
			foreach (BuildingItemViewModel building in array)
			{
				building.Tick();
			}
		}
	}

	/// <summary>
	/// Each show asks for fresh inner-city data and re-enables swiping, in case a previous session
	/// left EnableDrag off.
	/// </summary>
	protected override void OnShowStart()
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.SLG_申请城内信息);
		EnableDrag = true;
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
	/// Creates a building row only when the meta table has an entry for both this BuildingId and
	/// Level; without one the building is skipped and never shown.
	/// </summary>
	private void AddBuilding(BuildingInfo buildingInfo)
	{
		var meta = MetaTable<SLGBuildingObject>.ItemList.FirstOrDefault(p => p.BuildingId == buildingInfo.BuildingId && p.Level == buildingInfo.Level);
		if (meta == null)
		{
			return;
		}
		var vm = new BuildingItemViewModel(meta);
		vm.ClickCommand = new DelegateCommand(()=>OnClickBuilding(vm));
		BuildingList.Add(vm);
		
		// Applied after Add so that the status, countdown and level set on a new row follow the
		// same path as a later update.
		UpdateBuilding(vm,buildingInfo);
	}

	/// <summary>
	/// One tile of the outer map. Its coordinates come from 更新区域, and its contents come from Reset
	/// and UpdateLandInfo.
	/// </summary>
	public class LandItemViewModel : BindableObject
	{
		private byte _level;
		private string _name;
		private string _factionShortName;
		private bool _showFriendFlag;
		private bool _showEnemyFlag;

		private LandVector _lv;
		public int StaySecondValue;
		private SLGLandBattleStatus _battleStatus;
		private SLGResourceType _resourceType;
		private byte _resourceLevel;
		private string _awardContent;
		private string _factionName;
		private string _masterName;
		private CityCategoryTypeCode _category;
		private string _cityAward;
		private string _sprite;
		private ICommand _clickCommand;
		private ICommand _getAwardCommand;
		private bool _isMaster;
		private string _staySecond;

		/// <summary>
		/// Fills the tile from server data. Ownership picks the master label, and the faction
		/// decides which of the two flags shows.
		/// </summary>
		public void UpdateLandInfo(LandInfo landInfo)
		{
			ResourceType = landInfo.ResourceType;
			// The sprite name is built from the resource type's enum name, so a sprite asset must
			// exist for each resource type name.
			Sprite = "攻城战_" + ResourceType;
			

			// For a tile the player owns, the label depends on whether the tile holds a resource;
			// any other owner's name is shown as sent.
			if (landInfo.MasterId == HeroManager.Id)
			{
				IsMaster = true;
				if (landInfo.ResourceType == SLGResourceType.Empty)
				{
					MasterName = "我的城堡";
				}
				else
				{
					MasterName = "我的资源";
				}
			}
			else
			{
				IsMaster = false;
				MasterName = landInfo.MasterName;
			}

			BattleStatus = landInfo.BattleStatus;
			FactionShortName = landInfo.FactionShortName;
			Level = landInfo.Level;

			// An empty FactionId shows no flag. The player's own faction shows the friend flag and
			// any other faction shows the enemy flag, so at most one flag is on.
			if (landInfo.FactionId == ObjectId.Empty)
			{
				ShowFriendFlag = false;
				ShowEnemyFlag = false;
			}
			else
			{
				if (landInfo.FactionId == HeroManager.FactionId)
				{
					ShowFriendFlag = true;
					ShowEnemyFlag = false;
				}
				else
				{
					ShowFriendFlag = false;
					ShowEnemyFlag = true;
				}
			}
		}

		/// <summary>
		/// Puts the tile back to its unowned default state before a region's occupied tiles are
		/// applied.
		/// </summary>
		public void Reset()
		{
			MasterName = "空地";
			IsMaster = false;
			ResourceType = SLGResourceType.None;
			Sprite = "攻城战_" + ResourceType;
			BattleStatus = SLGLandBattleStatus.None;
			ShowFriendFlag = false;
			ShowEnemyFlag = false;
			Level = 1;
		}
		
		public byte Level
		{
			get
			{
				return _level;
			}
			set
			{
				SetProperty<byte>(ref _level, value, "Level");
			}
		}
		
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty<string>(ref _name, value, "Name");
			}
		}
		
		public string FactionShortName
		{
			get
			{
				return _factionShortName;
			}
			set
			{
				SetProperty<string>(ref _factionShortName, value, "FactionShortName");
			}
		}
		
		public bool ShowFriendFlag
		{
			get
			{
				return _showFriendFlag;
			}
			set
			{
				SetProperty<bool>(ref _showFriendFlag, value, "ShowFriendFlag");
			}
		}
		
		public bool ShowEnemyFlag
		{
			get
			{
				return _showEnemyFlag;
			}
			set
			{
				SetProperty<bool>(ref _showEnemyFlag, value, "ShowEnemyFlag");
			}
		}
		
		public LandVector Lv
		{
			get
			{
				return _lv;
			}
			set
			{
				SetProperty<LandVector>(ref _lv, value, "Lv");
			}
		}
		
		public SLGLandBattleStatus BattleStatus
		{
			get
			{
				return _battleStatus;
			}
			set
			{
				SetProperty<SLGLandBattleStatus>(ref _battleStatus, value, "BattleStatus");
			}
		}
		
		public SLGResourceType ResourceType
		{
			get
			{
				return _resourceType;
			}
			set
			{
				SetProperty<SLGResourceType>(ref _resourceType, value, "ResourceType");
			}
		}
		
		public byte ResourceLevel
		{
			get
			{
				return _resourceLevel;
			}
			set
			{
				SetProperty<byte>(ref _resourceLevel, value, "ResourceLevel");
			}
		}
		
		public string AwardContent
		{
			get
			{
				return _awardContent;
			}
			set
			{
				SetProperty<string>(ref _awardContent, value, "AwardContent");
			}
		}
		
		public string FactionName
		{
			get
			{
				return _factionName;
			}
			set
			{
				SetProperty<string>(ref _factionName, value, "FactionName");
			}
		}
		
		public string MasterName
		{
			get
			{
				return _masterName;
			}
			set
			{
				SetProperty<string>(ref _masterName, value, "MasterName");
			}
		}
		
		public CityCategoryTypeCode Category
		{
			get
			{
				return _category;
			}
			set
			{
				SetProperty<CityCategoryTypeCode>(ref _category, value, "Category");
			}
		}
		
		public string CityAward
		{
			get
			{
				return _cityAward;
			}
			set
			{
				SetProperty<string>(ref _cityAward, value, "CityAward");
			}
		}
		
		public string Sprite
		{
			get
			{
				return _sprite;
			}
			set
			{
				SetProperty<string>(ref _sprite, value, "Sprite");
			}
		}
		
		public ICommand ClickCommand
		{
			get
			{
				return _clickCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _clickCommand, value, "ClickCommand");
			}
		}
		
		public ICommand GetAwardCommand
		{
			get
			{
				return _getAwardCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _getAwardCommand, value, "GetAwardCommand");
			}
		}
		
		public bool IsMaster
		{
			get
			{
				return _isMaster;
			}
			set
			{
				SetProperty<bool>(ref _isMaster, value, "IsMaster");
			}
		}
		
		public string StaySecond
		{
			get
			{
				return _staySecond;
			}
			set
			{
				SetProperty<string>(ref _staySecond, value, "StaySecond");
			}
		}
	}

	/// <summary>
	/// One building in the inner city. Name and Sprite come straight from its meta entry, while the
	/// timers and status are set by UpdateBuilding.
	/// </summary>
	public class BuildingItemViewModel : BindableObject
	{
		public BuildingItemViewModel(SLGBuildingObject meta)
		{
			Meta = meta;
		}

		public SLGBuildingObject Meta;

		/// <summary>
		/// Seconds left on the current job. Plain field with no change notice; Tick turns it into
		/// the bound RemainTimeSpan text.
		/// </summary>
		public int RemainSecond;
		
		private bool _hasWork = false;
		private bool _hasAward = false;
		private bool _isFree = false;
		private string _remainTimeSpan;
		private ICommand _clickCommand;
		private string _workingContent;
		private SLGWorkingStatus _workingStatus;
		private byte _level;
		private byte _nextLevel;

		/// <summary>
		/// Called once a second by CountDown and once by UpdateBuilding. It counts RemainSecond
		/// down and formats it, and at zero it only acts on buildings that are building or
		/// upgrading.
		/// </summary>
		public void Tick()
		{
			if (RemainSecond > 0)
			{
				RemainSecond--;
				RemainTimeSpan = GameUtils.SecondFormat(RemainSecond);
			}
			else
			{
				// Once the countdown is exhausted during building or upgrading, each tick sends
				// SLG_祈祷 with the building id, and this repeats every second until an update
				// changes the status or the countdown.
				if (WorkingStatus == SLGWorkingStatus.建造中 || WorkingStatus == SLGWorkingStatus.升级中)
				{
					NetworkFactory.SendOperationEvent(OperationEventCode.SLG_祈祷,new object[]{Meta.BuildingId});
				}
			}
		}

		public bool HasWork
		{
			get
			{
				return _hasWork;
			}
			set
			{
				SetProperty<bool>(ref _hasWork, value, "HasWork");
			}
		}

		
		public bool HasAward
		{
			get
			{
				return _hasAward;
			}
			set
			{
				SetProperty<bool>(ref _hasAward, value, "HasAward");
			}
		}

		public bool IsFree
		{
			get
			{
				return _isFree;
			}
			set
			{
				SetProperty<bool>(ref _isFree, value, "IsFree");
			}
		}

		public string RemainTimeSpan
		{
			get
			{
				return _remainTimeSpan;
			}
			set
			{
				SetProperty<string>(ref _remainTimeSpan, value, "RemainTimeSpan");
			}
		}
		
		public ICommand ClickCommand
		{
			get
			{
				return _clickCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _clickCommand, value, "ClickCommand");
			}
		}
		
		public string WorkingContent
		{
			get
			{
				return _workingContent;
			}
			set
			{
				SetProperty<string>(ref _workingContent, value, "WorkingContent");
			}
		}
		
		public string Name
		{
			get
			{
				return Meta.Name;
			}
		}
		
		public string Sprite
		{
			get
			{
				return Meta.Sprite;
			}
		}

		public SLGWorkingStatus WorkingStatus
		{
			get
			{
				return _workingStatus;
			}
			set
			{
				SetProperty<SLGWorkingStatus>(ref _workingStatus, value, "WorkingStatus");
			}
		}

		public byte Level
		{
			get
			{
				return _level;
			}
			set
			{
				SetProperty<byte>(ref _level, value, "Level");
			}
		}

		public byte NextLevel
		{
			get
			{
				return _nextLevel;
			}
			set
			{
				SetProperty<byte>(ref _nextLevel, value, "NextLevel");
			}
		}
	}

	/// <summary>
	/// Copies server state onto a row and ticks it once. For UpgradeTotalSecond 60, RemainSecond
	/// becomes 60, Tick drops it to 59 and the bound text shows 59 seconds.
	/// </summary>
	void UpdateBuilding(BuildingItemViewModel vm, BuildingInfo buildingInfo)
	{
		Debug.LogFormat("buildingInfo.WorkingStatus is {0},{1}",buildingInfo.BuildingId,buildingInfo.WorkingStatus);
		vm.WorkingStatus = buildingInfo.WorkingStatus;
		vm.RemainSecond = buildingInfo.UpgradeTotalSecond;
		vm.Level = buildingInfo.Level;
		// The byte cast wraps, so a Level of 255 gives a NextLevel of 0.
		vm.NextLevel = (byte)(vm.Level + 1);
		vm.Tick();
	}

	private void OnClickBuilding(BuildingItemViewModel vm)
	{
		Debug.LogFormat("你点击了{0}", vm.Name);
		NetworkFactory.SendOperationEvent(OperationEventCode.SLG_建筑物信息,new object[]{vm.Meta.BuildingId});
	}

	/// <summary>
	/// One marching formation row. Progress is kept locally by counting PastSecond up, and server
	/// updates overwrite it.
	/// </summary>
	public class FormationItemViewModel : BindableObject
	{
		public FormationItemViewModel(ObjectId formationId, int totalSecond, int pastSecond)
		{
			FormationId = formationId;
			TotalSecond = totalSecond;
			PastSecond = pastSecond;
		}

		/// <summary>
		/// Key used to find the row for updates, deletions and commands.
		/// </summary>
		public ObjectId FormationId;

		private ICommand _clickCommand;
		private ICommand _speedCommand;
		private ICommand _backCommand;
		private FormationStatus _formationStatus;
		private FormationAction _formationAction;
		private SLGResourceType _resourceType;
		
		public ICommand ClickCommand
		{
			get
			{
				return _clickCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _clickCommand, value, "ClickCommand");
			}
		}
		
		public ICommand SpeedCommand
		{
			get
			{
				return _speedCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _speedCommand, value, "SpeedCommand");
			}
		}
		
		public ICommand BackCommand
		{
			get
			{
				return _backCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _backCommand, value, "BackCommand");
			}
		}
		

		private string _optionName;

		private string _title;
		
		private string _remainTime;
		

		private float _progressBar;

		/// <summary>
		/// TotalSecond and PastSecond are plain fields. Only ProgressBar and RemainTime notify
		/// bindings, so both must be refreshed through UpdateProgress after these change.
		/// </summary>
		public int TotalSecond;

		public int PastSecond;

		/// <summary>
		/// Sets the bar and text from the current seconds, then advances PastSecond by one. With
		/// TotalSecond 10 and PastSecond 4, the bar is 0.4, the text shows 6 seconds and PastSecond
		/// becomes 5.
		/// </summary>
		public void UpdateProgress()
		{

			// This check runs first, so TotalSecond 0 with PastSecond 0 counts as arrived, with a
			// full bar and a fixed label.
			if (PastSecond >= TotalSecond)
			{
				ProgressBar = 1;
				RemainTime = "已抵达";
			}
			else if (TotalSecond <= 0 || PastSecond < 0)
			{
				// Reached only when TotalSecond is zero or less with PastSecond below it, or when
				// PastSecond is negative. For example, TotalSecond 10 with PastSecond −1 gives an
				// empty bar and a placeholder label.
				Debug.LogErrorFormat("------- error,{0},{1}",TotalSecond,PastSecond);
				ProgressBar = 0;
				RemainTime = "计算中";
			}
			else
			{
				ProgressBar = (float) PastSecond / (float)TotalSecond;
				RemainTime = GameUtils.SecondFormat(TotalSecond - PastSecond);
			}

			// Advances even in the arrived and error branches, so repeated calls keep counting
			// past TotalSecond.
			PastSecond++;
		}

		public FormationStatus FormationStatus
		{
			get
			{
				return _formationStatus;
			}
			set
			{
				SetProperty<FormationStatus>(ref _formationStatus, value, "FormationStatus");
			}
		}

		public FormationAction FormationAction
		{
			get
			{
				return _formationAction;
			}
			set
			{
				SetProperty<FormationAction>(ref _formationAction, value, "FormationAction");
			}
		}
		
		public SLGResourceType ResourceType
		{
			get
			{
				return _resourceType;
			}
			set
			{
				SetProperty<SLGResourceType>(ref _resourceType, value, "ResourceType");
			}
		}
		
		public string OptionName
		{
			get
			{
				return _optionName;
			}
			set
			{
				SetProperty<string>(ref _optionName, value, "OptionName");
			}
		}
		
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				SetProperty<string>(ref _title, value, "Title");
			}
		}

		public string RemainTime
		{
			get
			{
				return _remainTime;
			}
			set
			{
				SetProperty<string>(ref _remainTime, value, "RemainTime");
			}
		}
		
		public float ProgressBar
		{
			get
			{
				return _progressBar;
			}
			set
			{
				SetProperty<float>(ref _progressBar, value, "ProgressBar");
			}
		}
	}


	/// <summary>
	/// Display text for the six currencies, set together by the currency handler.
	/// </summary>
	private string _wood;
	private string _iron;
	private string _mine;
	private string _grain;
	private string _soldier;
	private string _crystal;

	/// <summary>
	/// Static numeric copies of the same six amounts, written by every currency update and shared
	/// across instances.
	/// </summary>
	public static int CrystalValue;
	public static int WoodValue;
	public static int IronValue;
	public static int MineValue;
	public static int GrainValue;
	public static int SoldierValue;
	private SLGFormationPageTab _formationPageTab;

	public string Wood
	{
		get
		{
			return _wood;
		}
		set
		{
			SetProperty<string>(ref _wood, value, "Wood");
		}
	}

	public string Iron
	{
		get
		{
			return _iron;
		}
		set
		{
			SetProperty<string>(ref _iron, value, "Iron");
		}
	}

	public string Mine
	{
		get
		{
			return _mine;
		}
		set
		{
			SetProperty<string>(ref _mine, value, "Mine");
		}
	}

	public string Grain
	{
		get
		{
			return _grain;
		}
		set
		{
			SetProperty<string>(ref _grain, value, "Grain");
		}
	}

	public string Soldier
	{
		get
		{
			return _soldier;
		}
		set
		{
			SetProperty<string>(ref _soldier, value, "Soldier");
		}
	}

	public string Crystal
	{
		get
		{
			return _crystal;
		}
		set
		{
			SetProperty<string>(ref _crystal, value, "Crystal");
		}
	}
	#region 攻城战

	/// <summary>
	/// The current page tab; ClickPageTab sets it before sending the matching request.
	/// </summary>
	public SLGPageTab PageTab
	{
		get
		{
			return _pageTab;
		}
		set
		{
			SetProperty<SLGPageTab>(ref _pageTab, value, "PageTab");
		}
	}

	/// <summary>
	/// Positions of type 正面 and 负面 are rebuilt from each 王城 reply; each item carries an assign
	/// command.
	/// </summary>
	public ObservableList<OfficialPositionViewModel> PositiveOfficialPositionList { get; set; } = new ObservableList<OfficialPositionViewModel>();
	
	public ObservableList<OfficialPositionViewModel> NegativeOfficialPositionList { get; set; } = new ObservableList<OfficialPositionViewModel>();
	
	/// <summary>
	/// Past kings, rebuilt from each 历届国王 reply and without commands.
	/// </summary>
	public ObservableList<OfficialPositionViewModel> KingList { get; set; } = new ObservableList<OfficialPositionViewModel>();
	
	public ObservableList<PlayerBaseViewModel> PlayerList { get; set; } = new ObservableList<PlayerBaseViewModel>();
	
	/// <summary>
	/// Reused instance that receives the 特殊 position from each 王城 reply; OnClickAssign compares its
	/// PlayerId with the player's id.
	/// </summary>
	public OfficialPositionViewModel KingVm { get; set; } = new OfficialPositionViewModel();

	/// <summary>
	/// Copy of the position chosen for assignment, written by OnClickAssign and read by 确认分配官职.
	/// </summary>
	public OfficialPositionViewModel SelectedPosition { get; set; } = new OfficialPositionViewModel();


	/// <summary>
	/// True once a player in PlayerList has been clicked; cleared whenever a new candidate list
	/// arrives.
	/// </summary>
	private bool _hasTargetPlayer;

	public bool HasTargetPlayer
	{
		get
		{
			return _hasTargetPlayer;
		}
		set
		{
			SetProperty<bool>(ref _hasTargetPlayer, value, "HasTargetPlayer");
		}
	}

	/// <summary>
	/// Rebuilds the list of candidate players for an official position from the list under key 1.
	/// </summary>
	private void On攻城战_分配官职_人员列表(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out IList aList);
		
		Debug.LogFormat("On攻城战_分配官职_人员列表 : " + aList.Count);

		HasTargetPlayer = false;

		PlayerList.Clear();
		
		foreach (Dictionary<byte, object> dict in aList)
		{
			PlayerBaseInfo item = new PlayerBaseInfo();
			NetworkDataContract<PlayerBaseInfo>.Deserialize(dict, item);

			// A player whose ModelId has no model entry is logged and left out, so the list can be
			// shorter than the reply.
			var model = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == item.ModelId);
			if (model == null)
			{
				Debug.LogErrorFormat("未找到模型:" + item.ModelId);
				continue;
			}

			var vm = new PlayerBaseViewModel()
			{
				Sprite = model.IconPrefab,
				FactionName = item.FactionName,
				PlayerId = item.PlayerId,
				PlayerName = item.PlayerName,
			};
			// Each row's command captures its own vm, so clicking selects exactly that player.
			vm.ClickCommand = new DelegateCommand(() => OnClickPlayer(vm));
			PlayerList.Add(vm);
		}
	}
	
	/// <summary>
	/// Single selection: every row is cleared and then the clicked one is marked, so at most one
	/// row shows as selected.
	/// </summary>
	private void OnClickPlayer(PlayerBaseViewModel vm)
	{
		_selectedPlayer = vm;
		
		foreach (PlayerBaseViewModel playerVm in PlayerList)
		{
			playerVm.Selected = false;
		}
		_selectedPlayer.Selected = true;
		
		HasTargetPlayer = true;
	}

	/// <summary>
	/// The player last clicked in PlayerList; 确认分配官职 sends nothing while it is null.
	/// </summary>
	private PlayerBaseViewModel _selectedPlayer;

	/// <summary>
	/// Sends the chosen player's id with the PositionId of SelectedPosition; the result comes back
	/// through the server's later events.
	/// </summary>
	public void 确认分配官职()
	{
		if (_selectedPlayer != null)
		{
			NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_分配官职, new object[]
			{
				_selectedPlayer.PlayerId, SelectedPosition.Entity.PositionId
			});
		}
	}

	public void 领取工资()
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_请求领取职位奖励);
	}
	
	/// <summary>
	/// Sorts each position from the list under key 1 by the Type of its meta entry. 特殊 goes into
	/// KingVm, 正面 and 负面 go into their lists, and any other type is dropped.
	/// </summary>
	private void On攻城战_王城信息(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out IList aList);
		
		PositiveOfficialPositionList.Clear();
		NegativeOfficialPositionList.Clear();
		
		Debug.LogFormat("On攻城战_王城信息 : " + aList.Count);
		foreach (Dictionary<byte, object> item in aList)
		{
			PlayerOfficialPositionItemEntity data1 = new PlayerOfficialPositionItemEntity();
			NetworkDataContract<PlayerOfficialPositionItemEntity>.Deserialize(item, data1);
			
			// A position id missing from the meta table is logged and skipped.
			var metaData = MetaTable<OfficialPositionObject>.ItemList.FirstOrDefault(p => p.Id == data1.PositionId);
			if (metaData == null)
			{
				Debug.LogErrorFormat("未找到职位信息 : " + data1.PositionId);
				continue;
			}

			if (metaData.Type == OfficialPositionType.特殊)
			{
				KingVm.Setup(data1,metaData);
			}
			else if (metaData.Type == OfficialPositionType.正面)
			{
				var vm = new OfficialPositionViewModel();
				vm.Setup(data1,metaData);
				vm.AssignCommand = new DelegateCommand(()=>OnClickAssign(vm));
				PositiveOfficialPositionList.Add(vm);
			}
			else if (metaData.Type == OfficialPositionType.负面)
			{
				var vm = new OfficialPositionViewModel();
				vm.Setup(data1,metaData);
				vm.AssignCommand = new DelegateCommand(()=>OnClickAssign(vm));
				NegativeOfficialPositionList.Add(vm);
			}
		}
	}
	
	/// <summary>
	/// Rebuilds KingList from the list under key 1, silently skipping entries whose position has no
	/// meta entry.
	/// </summary>
	private void On攻城战_历届国王(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte) 1, out IList aList);
		
		Debug.LogFormat("--- On攻城战_历届国王 " + aList.Count);

		KingList.Clear();
		
		foreach (Dictionary<byte, object> item in aList)
		{
			PlayerOfficialPositionItemEntity data1 = new PlayerOfficialPositionItemEntity();
			NetworkDataContract<PlayerOfficialPositionItemEntity>.Deserialize(item, data1);
			
			var metaData = MetaTable<OfficialPositionObject>.ItemList.FirstOrDefault(p => p.Id == data1.PositionId);
			if (metaData == null)
			{
				continue;
			}

			var vm = new OfficialPositionViewModel();
			vm.Setup(data1,metaData);
			KingList.Add(vm);
		}
		
	}
	
	/// <summary>
	/// Only the player who holds the king position may assign. Anyone else gets a message, and the
	/// tab does not change.
	/// </summary>
	private void OnClickAssign(OfficialPositionViewModel vm)
	{
		if (KingVm.Entity.PlayerId != HeroManager.Id)
		{
			视图_冒泡消息.ShowMessage("只有国王才能分配官职");
			return;
		}
		
		// SelectedPosition is kept as a separate object and refilled here, so views bound to it
		// stay attached.
		SelectedPosition.Setup(vm.Entity,vm.Meta);
		// Switching to the member-list tab also sends that tab's candidate request through
		// ClickPageTab.
		ClickPageTab(SLGPageTab.分配官职_帮派成员列表.ToString());
	}

	#endregion
	/// <summary>
	/// One official position, with its server entity and meta entry. Setup can be called again on
	/// the same instance, as KingVm and SelectedPosition are.
	/// </summary>
	public class OfficialPositionViewModel : BindableObject
	{
		public PlayerOfficialPositionItemEntity Entity;
		public void Setup(PlayerOfficialPositionItemEntity entity, OfficialPositionObject meta)
		{
            Entity = entity;
            // An empty PlayerId marks an unassigned position.
            IsAssigned = entity.PlayerId != ObjectId.Empty;
            
				Meta = meta;
				PositionName = Meta.Name;
				PositionDesc = meta.Desc;
			
            // Player fields are written only for an assigned position whose model is found;
            // otherwise they keep the values they already had.
            if (IsAssigned)
            {
	            var model = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == entity.ModelId);
	            if (model == null)
	            {
		           Debug.LogErrorFormat("模型不存在:" + entity.ModelId);
		           return;
	            }

	            Sprite = model.IconPrefab;
	            ModelName = model.Name;
	            PlayerName = entity.PlayerName;
		        FactionName = entity.FactionName;
	            Level = entity.Level;
	            Power = entity.Power;
            }
		}
		
		
		private string _sprite;
		
		private string _modelName;
		
		private string _playerName;
		
		private string _positionName;
		
		private string _positionDesc;
		
		private int _battleId;
		
		private int _level;
		
		private long _power;

		private string _factionName;
		
		
		private bool _isAssigned;
		
		private ICommand _assignCommand;
		
		public string Sprite
		{
			get
			{
				return _sprite;
			}
			set
			{
				SetProperty<string>(ref _sprite, value, "Sprite");
			}
		}
		
		public string ModelName
		{
			get
			{
				return _modelName;
			}
			set
			{
				SetProperty<string>(ref _modelName, value, "ModelName");
			}
		}
		
		public string PlayerName
		{
			get
			{
				return _playerName;
			}
			set
			{
				SetProperty<string>(ref _playerName, value, "PlayerName");
			}
		}
		
		public string PositionName
		{
			get
			{
				return _positionName;
			}
			set
			{
				SetProperty<string>(ref _positionName, value, "PositionName");
			}
		}
		
		public string PositionDesc
		{
			get
			{
				return _positionDesc;
			}
			set
			{
				SetProperty<string>(ref _positionDesc, value, "PositionDesc");
			}
		}
		
		public int BattleId
		{
			get
			{
				return _battleId;
			}
			set
			{
				SetProperty<int>(ref _battleId, value, "BattleId");
			}
		}
		
		public int Level
		{
			get
			{
				return _level;
			}
			set
			{
				SetProperty<int>(ref _level, value, "Level");
			}
		}
		
		public long Power
		{
			get
			{
				return _power;
			}
			set
			{
				SetProperty<long>(ref _power, value, "Power");
			}
		}

		public string FactionName
		{
			get
			{
				return _factionName;
			}
			set
			{
				SetProperty<string>(ref _factionName, value, "FactionName");
			}
		}
		
		public bool IsAssigned
		{
			get
			{
				return _isAssigned;
			}
			set
			{
				SetProperty<bool>(ref _isAssigned, value, "IsAssigned");
			}
		}
		
		public ICommand AssignCommand
		{
			get
			{
				return _assignCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _assignCommand, value, "AssignCommand");
			}
		}
		public OfficialPositionObject Meta;


	}

	/// <summary>
	/// One selectable player in the assignment candidate list; Selected is driven only by
	/// OnClickPlayer.
	/// </summary>
	public class PlayerBaseViewModel : BindableObject
	{
		public ObjectId PlayerId;
		
		private string _factionName;
		
		private string _playerName;
		
		private string _sprite;
		
		private ICommand _clickCommand;
		
		private bool _selected;
		
		public string FactionName
		{
			get
			{
				return _factionName;
			}
			set
			{
				SetProperty<string>(ref _factionName, value, "FactionName");
			}
		}
		
		public string PlayerName
		{
			get
			{
				return _playerName;
			}
			set
			{
				SetProperty<string>(ref _playerName, value, "PlayerName");
			}
		}
		
		public string Sprite
		{
			get
			{
				return _sprite;
			}
			set
			{
				SetProperty<string>(ref _sprite, value, "Sprite");
			}
		}
		
		public ICommand ClickCommand
		{
			get
			{
				return _clickCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _clickCommand, value, "ClickCommand");
			}
		}
		
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				SetProperty<bool>(ref _selected, value, "Selected");
			}
		}
	}

	/// <summary>
	/// A clickable map coordinate whose click command is wired in the constructor.
	/// </summary>
	public class LandVectorViewModel : BindableObject
	{
		public LandVectorViewModel()
		{
			ClickCommand = new DelegateCommand(OnClick);
		}

		private ICommand _clickCommand;

		private string _name;
		
		private int _level;

		private string _factionShortName;

		private LandVector _lv;
		
		private bool _isFriend;

		private void OnClick()
		{
			// Sends BladeHunt_移动令牌 with this item's current Lv, read at click time, so changing Lv
			// later changes the target.
			NetworkFactory.SendOperationEvent(OperationEventCode.BladeHunt_移动令牌, new object[] {_lv});
		}
		
		public ICommand ClickCommand
		{
			get
			{
				return _clickCommand;
			}
			set
			{
				SetProperty<ICommand>(ref _clickCommand, value, "ClickCommand");
			}
		}
		
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty<string>(ref _name, value, "Name");
			}
		}
		
		public int Level
		{
			get
			{
				return _level;
			}
			set
			{
				SetProperty<int>(ref _level, value, "Level");
			}
		}
		
		public string FactionShortName
		{
			get
			{
				return _factionShortName;
			}
			set
			{
				SetProperty<string>(ref _factionShortName, value, "FactionShortName");
			}
		}

		public LandVector Lv
		{
			get
			{
				return _lv;
			}
			set
			{
				SetProperty<LandVector>(ref _lv, value, "Lv");
			}
		}
		
		public bool IsFriend
		{
			get
			{
				return _isFriend;
			}
			set
			{
				SetProperty<bool>(ref _isFriend, value, "IsFriend");
			}
		}
		


	}
}
