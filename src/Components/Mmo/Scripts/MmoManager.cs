/*
 * Keeps the MMO instance view models (MmoViewModelList) and the static NPC view models in step
 * with server sub-events and battle messages. Awake subscribes every handler and OnDestroy
 * unsubscribes the same set, so the two lists must be changed together. Instance-add and
 * follower-add events both go through BatchAddMmo, which creates or updates a leader and its
 * members, drops monster entries no longer in the team, and chains members behind the leader in
 * order. Battle start clears other instances and hides NPCs, battle end shows NPCs again, and
 * LoadStaticNpc swaps the NPC set when the map changes.
 */
using Assets.Scripts.视图;
using Doozy.Engine;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Components.Battle.Scripts;
using UnityEngine;
using MongoDB.Bson;
using Random = UnityEngine.Random;
using DG.Tweening;

namespace Components.Mmo.Scripts
{
	public class MmoManager : BindableMonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so it points at the most recently awakened component.
		/// </summary>
		public static MmoManager Instance;

		public ObservableList<MmoItemViewModel> MmoViewModelList { get; } = new ObservableList<MmoItemViewModel>();
		public ObservableList<MmoItemViewModel> NpcViewModelList { get; } = new ObservableList<MmoItemViewModel>();
		/// <summary>
		/// Static, so it outlives this component and is not cleared in OnDestroy; entries are only
		/// ever added.
		/// </summary>
		public static readonly Dictionary<MmoClientItem, MapObject> NpcList = new Dictionary<MmoClientItem, MapObject>();

		protected void Awake()
		{
			Instance = this;
			Message.AddListener<BattleStartMessage>(OnMMEvent);
			Message.AddListener<BattleEndMessage>(OnMMEvent);

			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_跟随者_添加, Mmo_跟随者_添加);
			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_跟随者_删除, Mmo_跟随者_删除);
			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_实例_添加, Mmo_实例_添加);
			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_实例_删除, Mmo_实例_删除);
			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_实例_移动, Mmo_实例_移动);
			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_显示战斗, Mmo_显示战斗);
			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_外观刷新, Mmo_外观刷新);
			NetworkFactory.AddSubEventListener(SubEventCode.Mmo_普通喊话, Mmo_普通喊话);
			

			// NPC_列表 is also removed in OnDestroy; any new subscription here needs a matching
			// removal there.
			NetworkFactory.AddSubEventListener(SubEventCode.NPC_列表, OnNPC_列表);
		}

		private void Mmo_普通喊话(EventData response)
		{
			response.Parameters.TryReadDic((byte) ParameterCode.Key1, out ObjectId id);
			response.Parameters.TryReadDic((byte) ParameterCode.Key2, out string msg);
			Debug.LogFormat("message is {0}", msg);
			// The null-conditional call means a message for an id with no view model is dropped.
			MmoViewModelList.FirstOrDefault(p => p.Id == id)?.MyBinder.Say(msg);

		}

		private void OnDestroy()
		{
			Message.RemoveListener<BattleStartMessage>(OnMMEvent);
			Message.RemoveListener<BattleEndMessage>(OnMMEvent);

			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_跟随者_添加, Mmo_跟随者_添加);
			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_跟随者_删除, Mmo_跟随者_删除);
			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_实例_添加, Mmo_实例_添加);
			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_实例_删除, Mmo_实例_删除);
			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_实例_移动, Mmo_实例_移动);
			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_显示战斗, Mmo_显示战斗);
			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_外观刷新, Mmo_外观刷新);
			NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_普通喊话, Mmo_普通喊话);
			NetworkFactory.RemoveSubEventListener(SubEventCode.NPC_列表, OnNPC_列表);
		}

		private void OnNPC_列表(EventData response)
		{
			response.Parameters.TryReadDic((byte) ParameterCode.Key1, out IList data);

			// Every parameter key is matched against map ids, and each parameter value is cast to
			// a list of MmoClientItem. Dictionary.Add throws if the same MmoClientItem key arrives
			// twice.
			foreach (var pair in response.Parameters)
			{
				var mapObject = MetaTable<MapObject>.ItemList.FirstOrDefault(p => p.Id == pair.Key);
				if (mapObject != null)
				{
					foreach (MmoClientItem value in (IList) pair.Value)
					{
						NpcList.Add(value, mapObject);
					}
				}
			}
		}

		private void Mmo_外观刷新(EventData response)
		{
			response.Parameters.TryReadDic((byte) ParameterCode.Key1, out MmoClientItem mmo);
			Debug.LogFormat("Mmo_外观刷新 " + mmo.Name);
			var vm = MmoViewModelList.FirstOrDefault(p => p.Id == mmo.Id);
			if (vm != null)
			{
				vm.MmoTitle = mmo.Title;
				// The title flag follows the new title, so an empty or null title hides it.
				if (string.IsNullOrEmpty(vm.MmoTitle))
				{
					vm.ShowTitle = false;
				}
				else
				{
					vm.ShowTitle = true;
				}
			}
		}

		private void Mmo_显示战斗(EventData response)
		{
			response.Parameters.TryReadDic((byte) ParameterCode.Key1, out ObjectId id);
			// If Key2 is missing, the error is logged but result keeps its default false, and that
			// false is still applied below.
			if (!response.Parameters.TryReadDic((byte) ParameterCode.Key2, out bool result))
			{
				Debug.LogErrorFormat("result 参数错误");
			}

			var vm = MmoViewModelList.FirstOrDefault(p => p.Id == id);
			if (vm != null)
			{
				vm.IsInBattle = result;
			}
		}

		// Use this for initialization
		private void Start()
		{
			BindingHelper.AddSource(GetType().Name, this);
		}

		private void Mmo_实例_移动(EventData response)
		{
			response.Parameters.TryReadDic((byte) ParameterCode.Key1, out ObjectId id);
			response.Parameters.TryReadDic((byte) ParameterCode.Key2, out Vector vector);

			var vm = MmoViewModelList.FirstOrDefault(p => p.Id == id);
			// Movement updates for the local hero are ignored, so its destination is never set
			// from this event.
			if (vm != null && vm.Id != HeroManager.Id)
			{
				vm.Destination = VectorConverter.VectorToVector2(vector);
			}
		}

		private void Mmo_实例_添加(EventData eventData)
		{
			// The counter is incremented before any check, so it counts every received add event,
			// including rejected ones.
			NetworkFactory.Instance.Real实例添加数++;
			if (!eventData.Parameters.TryReadDic((byte) ParameterCode.Key1, out MmoClientItem leader))
			{
				Debug.LogFormat("not found leader");
				return;
			}

			// A team led by the local hero is not passed to BatchAddMmo by this handler.
			if (leader.Id == HeroManager.Id)
			{
				return;
			}

			//小队成功地址事件。这是队长的通知，属于被动通知，才需要组件添加
			BatchAddMmo(eventData.Parameters);
		}

		/// <summary>
		/// Returns the leader view model, or null when a required key is missing, a battle is
		/// active, or the map id is not in the meta table. Key5 is optional and falls back to
		/// ObjectId.Empty.
		/// </summary>
		public MmoItemViewModel BatchAddMmo(Dictionary<byte, object> data)
		{
			if (!data.TryReadDic((byte) ParameterCode.Key1, out MmoClientItem leader))
			{
				Debug.LogFormat("not found leader");
				return null;
			}

			if (!data.TryReadDic((byte) ParameterCode.Key2, out IList members))
			{
				Debug.LogFormat("not found member");
				return null;
			}

			if (!data.TryReadDic((byte) ParameterCode.Key3, out byte mapId))
			{
				Debug.LogFormat("not found mapId");
				return null;
			}

			if (!data.TryReadDic((byte) ParameterCode.Key4, out Vector vector))
			{
				Debug.LogFormat("not found targetPosition");
				return null;
			}

			if (!data.TryReadDic((byte) ParameterCode.Key5, out ObjectId teamId))
			{
				teamId = ObjectId.Empty;
			}

			// Holds the leader plus every member id; used below to decide which existing entries
			// still belong to this team.
			var mmoInstanceIdList = new List<ObjectId>() {leader.Id};
			mmoInstanceIdList.AddRange(members.Cast<MmoClientItem>().Select(item => item.Id));

			if (BattleManager.IsBattleActive)
			{
				return null;
			}

			var map = MetaTable<MapObject>.ItemList.FirstOrDefault(p => p.Id == mapId);
			if (map == null)
			{
				return null; //当前在更换地图
			}

			var leaderVm = MmoViewModelList.FirstOrDefault(p => p.Id == leader.Id);
			if (leaderVm == null)
			{
				leaderVm = AddInstanceMmo(leader, map, VectorConverter.VectorToVector2(vector), teamId);
			}

			// Update runs for both new and existing view models, so fresh data always overwrites
			// the old.
			leaderVm.Update(leader, map, VectorConverter.VectorToVector2(vector), teamId);
			leaderVm.DisableFollowUp();
			//更新队长
			//更新非队友
			foreach (var item in MmoViewModelList.Where(p => p.TeamId != ObjectId.Empty && p.TeamId == teamId).ToList())
			{
				if (!mmoInstanceIdList.Contains(item.Id) && item.MmoType == MmoTypeCode.怪物)
				{
					RemoveMmoInstance(item.Id);
				}
				else
				{
					item.DisableFollowUp();
				}
			}

			// Same cleanup for whoever currently follows this leader, whatever their team id.
			foreach (var item in MmoViewModelList.Where(p => p.Leader == leaderVm).ToList())
			{
				if (!mmoInstanceIdList.Contains(item.Id) && item.MmoType == MmoTypeCode.怪物)
				{
					RemoveMmoInstance(item.Id);
				}
				else
				{
					item.DisableFollowUp();
				}
			}

			// Slot numbers start at 1 in roster order: with members [A, B], A follows the leader
			// in slot 1 and B in slot 2.
			byte localPosition = 1;
			//更新队员
			foreach (MmoClientItem member in members)
			{
				var memberVm = MmoViewModelList.FirstOrDefault(p => p.Id == member.Id);
				if (memberVm == null)
				{
					memberVm = AddInstanceMmo(member, map, VectorConverter.VectorToVector2(vector), teamId);
				}

				memberVm.Update(member, map, VectorConverter.VectorToVector2(vector), teamId);
				memberVm.StartFollowUp(leaderVm, localPosition);
				localPosition++;
			}

			return leaderVm;
		}

		private void Mmo_实例_删除(EventData eventData)
		{
			NetworkFactory.Instance.Real实例删除数++;
			//获取删除的玩家id
			if (!eventData.Parameters.TryReadDic((byte) ParameterCode.Key1, out ObjectId id))
			{
				return;
			}

			if (!eventData.Parameters.TryReadDic((byte) ParameterCode.Key2, out ObjectId teamId))
			{
				teamId = ObjectId.Empty;
			}

			// Ids are read before the battle check, but nothing is removed while a battle is
			// active.
			if (BattleManager.IsBattleActive)
			{
				return;
			}

			var mmo = MmoViewModelList.FirstOrDefault(p => p.Id == id);
			if (mmo == null)
			{
				return;
			}

			RemoveMmoInstance(mmo.Id);
			// The mmo reference is still valid after its removal, so followers whose Leader is
			// that object and whose team id matches are removed too.
			foreach (var item in MmoViewModelList.Where(p => p.Leader == mmo && p.Leader != null && p.TeamId == teamId).ToList())
			{
				RemoveMmoInstance(item.Id);
			}
		}

		/// <summary>
		/// A missing id is a no-op.
		/// </summary>
		public void RemoveMmoInstance(ObjectId id)
		{
			var vm = MmoViewModelList.FirstOrDefault(p => p.Id == id);
			if (vm != null)
			{
				MmoViewModelList.Remove(vm);
			}
		}

		private void Mmo_跟随者_删除(EventData response)
		{
			Debug.LogFormat("Mmo_删除跟随者");
			response.Parameters.TryReadDic((byte) ParameterCode.Key1, out ObjectId leaderId);
			response.Parameters.TryReadDic((byte) ParameterCode.Key2, out ObjectId memberId);
			var leader = MmoViewModelList.FirstOrDefault(p => p.Id == leaderId);
			if (leader == null)
			{
				return;
			}

			// Follow-up is disabled only if the member actually follows that leader.
			MmoViewModelList.FirstOrDefault(p => p.Id == memberId && p.Leader == leader)?.DisableFollowUp();
		}

		private void Mmo_跟随者_添加(EventData response)
		{
			response.Parameters.TryReadDic((byte) ParameterCode.Key1, out ObjectId id);
			response.Parameters.TryReadDic((byte) ParameterCode.Key2, out Dictionary<byte, object> read);
			Debug.LogFormat("Mmo_添加跟随者");
			// Key2 carries a team as BatchAddMmo reads it (leader, members, map, position, team id).
			BatchAddMmo(read);
		}

		private void OnMMEvent(BattleStartMessage obj)
		{
			// Removes every instance except the local hero and those following it, then hides all
			// NPCs.
			ClearInstanceMmo();
			foreach (MmoItemViewModel item in NpcViewModelList.ToArray())
			{
				item.Hide();
			}
		}

		private void OnMMEvent(BattleEndMessage obj)
		{
			// Only NPCs are shown again; instances removed at battle start come back only through
			// later add events.
			foreach (MmoItemViewModel item in NpcViewModelList.ToArray())
			{
				item.Show();
			}
		}

		public static void SetLayerRecursively(GameObject go, string layerName)
		{
			// The true argument includes inactive children, and the root's own Transform is in the
			// result, so the whole hierarchy gets the layer.
			foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
			{
				trans.gameObject.layer = LayerMask.NameToLayer(layerName);
			}
		}

		public void ClearInstanceMmo()
		{
			//遍历角色处理
			foreach (MmoItemViewModel item in MmoViewModelList.ToArray())
			{
				if (item != HeroManager.Instance.ViewModel && item.Leader != HeroManager.Instance.ViewModel)
				{
					RemoveMmoInstance(item.Id);
				}
			}
		}

		private IEnumerator StartFollowUp(TeamMemberViewModel vm)
		{
			// Waits for the end of the current frame before starting follow-up.
			yield return new WaitForEndOfFrame();
			vm.StartFollowUp();
		}

		public MmoItemViewModel AddInstanceMmo(MmoClientItem clientItem, MapObject map, Vector3 targetPosition, ObjectId teamId)
		{
			// Returns the existing view model when the id is already listed, and logs an error
			// instead of creating a duplicate.
			var instance = MmoViewModelList.FirstOrDefault(p => p.Id == clientItem.Id);
			if (instance == null)
			{
				instance = new MmoItemViewModel(clientItem.Id);
				MmoViewModelList.Add(instance);
			}
			else
			{
				//更新状态
				Debug.LogErrorFormat("更新已有mmo {0}", instance.MmoName);
			}


			instance.ViewModel = instance;

			return instance;
		}

		/// <summary>
		/// 正常情况下是获取地面供玩家行走得区域，但现在地图是固定的，所以直接从预设出读取地图位置
		/// </summary>
		public void LoadStaticNpc(byte mapId)
		{
			// Nothing changes during a battle, so the NPC list keeps the previous map's entries
			// until a later call.
			if (BattleManager.IsBattleActive)
			{
				return;
			}

			var npcs = MetaTable<NpcObject>.ItemList.Where(p => p.Map != null && p.Map.Id == mapId).ToList();

			// NPCs from other maps are dropped; the rest are hidden and then shown again only if
			// they belong to mapId.
			var items = NpcViewModelList.Where(p => p.NpcObject.Map.Id != mapId).ToArray();
			foreach (var item in items)
			{
				NpcViewModelList.Remove(item);
			}

			//逻辑开始
			foreach (MmoItemViewModel item in NpcViewModelList.ToArray())
			{
				item.Hide();
			}

			foreach (var npc in npcs)
			{
				//在缓存里面证明不是新建,重新打开
				var instance = NpcViewModelList.FirstOrDefault(p => p.NpcId == npc.Id);
				// A cached NPC is reused rather than rebuilt.
				if (instance != null)
				{
					instance.Show();
					continue;
				}

				// NPCs without a model are logged and skipped, so they never appear in the list.
				if (npc.Model == null)
				{
					Debug.LogErrorFormat("未找到模型,{0},{1}", npc.Id, npc.Name);
					continue;
				}

				instance = new MmoItemViewModel((int) npc.Id, (int) npc.Model.Id)
				{
					TeleportPosition = VectorConverter.VectorToVector2(npc.Position), 
					MmoType = MmoTypeCode.普通,
					MmoName = npc.Name,
					MmoTitle = "电脑",
					ShowName = true,
					ShowTitle = true
				};

				NpcViewModelList.Add(instance);
				instance.ViewModel = instance;
			}
		}
	}
}
