/*
 * Lets normalization move a user's effects forward in time. UserEffectNormalizable proposes the
 * moment an active effect ends. The NEventEffectItemFinished it creates then expires states and
 * recomputes what depends on effects: construction, conversion jobs and dragon data. Finally it
 * notifies about the current user's expired effects.
 */
using System;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Effects
{
    public class UserEffectNormalizable : INormalizable
    {
        public static readonly UserEffectNormalizable Instance = new UserEffectNormalizable();

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            var nextFinishDate = GetNextFinishedDate(user, time);
            // No event is produced when no active state qualifies.
            return nextFinishDate != null ? new NEventEffectItemFinished(nextFinishDate.Value) : null;
        }

        private DateTime? GetNextFinishedDate(UserEditGuard user, DateTime time)
        {
            var items = user.Effect.EffectItems;
            if (items == null)
                return null;

            // Only states ending at or before the running bound count, and each match lowers the
            // bound: with time 100 and Until values 90, 110, 80 the scan takes 90, skips 110, then
            // takes 80.
            DateTime? result = null;
            foreach (var item in items)
            {
                if (item.ActiveState != null)
                {
                    if (item.ActiveState.Until > time)
                        continue;

                    time = item.ActiveState.Until;
                    result = item.ActiveState.Until;
                }
            }
            return result;
        }
    }

    public class NEventEffectItemFinished : NEvent
    {
        public NEventEffectItemFinished(DateTime time) : base(time)
        {
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
	        // Expiry runs first so the acceleration and dragon updates below see the effect list
	        // without the ended states.
	        var finishedItems = user.Effect.RemoveOrDeactivateOutdatedStates(fromTime);
            user.ConstructionData.UpdateAcceleration(user, fromTime);
            user.ResourcesConversion.UpdateJobsAcceleration(fromTime);
            user.Dragon.UpdateAbilitiesAcceleration(fromTime);
			user.Dragon.UpdateHitsRefreshTime(fromTime);
			user.Dragon.UpdateSelectedAbilities();
            user.Effect.OnEffectsChanged.Enqueue();
	        if (finishedItems != null && finishedItems.Count > 0)
	        {
		        user.Notifications.EffectsExpired(finishedItems);
	        }
        }
    }
}
