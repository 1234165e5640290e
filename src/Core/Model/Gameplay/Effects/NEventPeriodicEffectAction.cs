/*
 * A normalization event for one effect whose periodic action is due; PostProcess runs that action
 * at the event's own Time, not at fromTime.
 */
using System;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Effects
{
	public class NEventPeriodicEffectAction : NEvent
	{
		private readonly EffectItem _effectReadyToAct;

		public NEventPeriodicEffectAction(DateTime time, EffectItem effectsReadyToAct) : base(time)
		{
			_effectReadyToAct = effectsReadyToAct;
		}

		protected override void PostProcess(UserEditGuard user, DateTime fromTime)
		{
			user.Effect.InvokePeriodicAction(user, _effectReadyToAct, Time);
		}
	}
}
