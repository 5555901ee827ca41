/*
 * Spell attack: plays the owner's attack animation and loads the skill's effect at the clip's
 * first event time. The skill is found by unboxing FunctionId to an int. Area skills spawn their
 * prefab at a side centre under the combat unit container and use the prefab's MagicEffect damage
 * delay, which defaults to 1.5 seconds. Single-target skills spawn nothing and keep the 1.5-second
 * delay. The pre-action completes after that delay; a missing owner, target or skill completes it
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Animancer;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using Components.Battle.Scripts.Behaviors;
using DG.Tweening;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Components.Battle.Scripts.Behaviors
{
	/// <summary>
	/// 法术攻击行为
	/// </summary>
	public class MagicAttackBehaviour : BattleSingleUnitBehaviour
	{
		protected BattleItemViewModel Owner;
		protected BattleItemViewModel Target;

		public override void PreAction()
		{
			Owner = ClientUnits.FirstOrDefault(p => p.BattleUnitId == OwnerId);
			if (Owner == null)
			{
				SetPreActionDone();
				return;
			}

			Target = ClientUnits.FirstOrDefault(p => p.BattleUnitId == TargetId);
			if (Target == null)
			{
				SetPreActionDone();
				return;
			}

			HandlerPreAction(Owner.PlayAttack());
		}

		#region 处理法术攻击的事件和

		/// <summary>
		/// 施法关键帧捕捉之后，加载法术效果预设体到指定区域，
		/// 延时动画执行，练习准备工作，完成之后安排怪物接受动画，播放
		/// </summary>
		protected void OnAttackKeyEvent()
		{
			this.StartCoroutine(LoadEffect());
		}
		
		#endregion
		
		private IEnumerator LoadEffect()
		{
			// FunctionId is an object, so unboxing requires it to hold an int; a null value
			// throws.
			var skillId = (int) FunctionId;
			var skillMeta = MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.Id == skillId);
			if (skillMeta == null)
			{
				Debug.LogErrorFormat("Skill Id is NULL {0}", skillId);
				SetPreActionDone();
				yield break;
			}

			// A missing skill is logged and the action is marked done without an effect.
			var effectId = $"特效/{skillMeta.Effect}.prefab";
			float delay = 1.5f;
			if (skillMeta.IsAOE)
			{
				Vector3 position = Vector3.zero;
				// A buff area effect lands on the caster's own side and a damaging one on the far
				// side; a friendly caster's own side is on the right.
				if (skillMeta.IsGain)
				{
					if (Owner.Seat.ScreenCamp == BattleScreenCamp.友方)
					{
						Debug.LogFormat($"--- --- A");
						position = BattlePosition.Instance.RightCenterPosition;
					}
					else
					{
						Debug.LogFormat($"--- --- B");
						position = BattlePosition.Instance.LeftCenterPosition;
					}
				}
				else
				{
					if (Owner.Seat.ScreenCamp == BattleScreenCamp.友方)
					{
						Debug.LogFormat($"--- --- C");
						position = BattlePosition.Instance.LeftCenterPosition;
					}
					else
					{
						Debug.LogFormat($"--- --- D");
						position = BattlePosition.Instance.RightCenterPosition;
					}
				}

				Debug.LogFormat($"--- --- will show aoe magic at {position},{effectId},{skillMeta.IsAOE}");

				//以最快的执行速度创建这个预制体，创建之后，归属到战斗单元的容器之内
				var handler = Addressables.InstantiateAsync($"{effectId}", position
					, Quaternion.identity, BattleManager.Instance.CombatUnitContainer);
				// Waits for the asynchronous instantiation to finish before reading its
				// components.
				yield return handler;

				//试图获取特效脚本的初始化决策时间点
				var effect = handler.Result.GetComponent<MagicEffect>();
				if (effect != null)
				{
					// The prefab's own damage delay replaces the 1.5-second default.
					delay = effect._触发伤害延时;
				}
			}
			else
			{
				// Single-target skills spawn no effect; this loop only logs when a snapshot unit
				// is present and FunctionId is null.
				foreach (var snapshot in Snapshots)
				{
					var itemUnitId = snapshot.Key;
					var isSuccess = ClientUnits.FirstOrDefault(p => p.BattleUnitId == itemUnitId) != null;

					if (isSuccess && FunctionId == null)
						Debug.LogErrorFormat($"Magic Function id is NULL");
				}
			}

			SetPreActionDone(delay);
		}

		protected void HandlerPreAction(AnimancerState state)
		{
			var time = 0.5f;
			if (state.Events.Count > 0)
				time = state.Events[0].normalizedTime;
			state.Events.RemoveAll();
			// The clip's own events are replaced by one event that starts effect loading at the
			// first event time, or halfway through when the clip has no events.
			state.Events.Add(new AnimancerEvent(time, OnAttackKeyEvent));
			state.Events.OnEnd += () => {  };
		}
	}
}
