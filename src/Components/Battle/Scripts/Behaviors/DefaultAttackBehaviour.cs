/*
 * Melee attack: plays the owner's attack animation and completes the pre-action at the clip's
 * first event time, or halfway through when the clip has no events.
 */
using System.Linq;
using Animancer;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using UnityEngine;

namespace Components.Battle.Scripts.Behaviors
{
	/// <summary>
	/// 默认攻击行为（近战）
	/// </summary>
	public class DefaultAttackBehaviour : BattleSingleUnitBehaviour
	{
		protected BattleItemViewModel Owner;
		
		public override void PreAction()
		{
			Owner = ClientUnits.FirstOrDefault(p => p.BattleUnitId == OwnerId);
			// An OwnerId with no matching unit completes the pre-action at once.
			if (Owner == null)
			{
				SetPreActionDone();
				return;
			}
			HandlerPreAction(Owner.PlayAttack());
		}

		protected void HandlerPreAction(AnimancerState state)
		{
			var time = 0.5f;
			if (state.Events.Count > 0)
				time = state.Events[0].normalizedTime;
			// The clip's own events are removed so that only the completion event fires.
			state.Events.RemoveAll();
			state.Events.Add(new AnimancerEvent(time, () => { SetPreActionDone(); }));
			state.Events.OnEnd += () => {  };
		}
	}
}
