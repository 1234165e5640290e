using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	/// <summary>
	/// What a send leaves behind: the troops that stay at home with their defence and, when the
	/// target is a temporary mine, how far the mine's collection has come.
	/// </summary>
	public class TroopsSendingProgressContext : SimpleContext
	{
		public readonly LongProperty RemainingTroopsCount = new LongProperty();
		public readonly DoubleProperty RemainingDefence = new DoubleProperty();

		public readonly BoolProperty IsDynamicMine = new BoolProperty();
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly StringProperty CollectedResources = new StringProperty();

		public void Set(UserReadGuard user, UserRef<Location> locationRef, Dictionary<int, long> unselectedTroops)
		{
			RemainingTroopsCount.Set(TroopsParametersHelper.GetTotalTroopsAmount(unselectedTroops));
			// Null or empty troops give no info, which shows as no defence.
			var info = TroopsParametersHelper.GetTroopsInfo(user, unselectedTroops, true, true);
			RemainingDefence.Set(info != null ? info.Defence : 0);

			var location = locationRef.IsNull ? null : locationRef.Get(user);
			IsDynamicMine.Set(location != null && location.IsDinamicMine);
			if (!IsDynamicMine.Value)
				return;

			// The limit is the smaller of the capacity and the mine's total, as in the mine's own
			// progress row.
			var collected = user.Locations.GetDynamicMineCollectedResources(location);
			var limit = Math.Min(user.Locations.GetDynamicMineMaxCollectedCapacity(location), location.GameData.MineData.ResourceTotal);
			Progress.Set(limit > 0 ? (float)(collected / limit) : 0f);
			CollectedResources.SetFormat("{0}/{1}", Math.Ceiling(collected), Math.Ceiling(limit));
		}
	}
}
