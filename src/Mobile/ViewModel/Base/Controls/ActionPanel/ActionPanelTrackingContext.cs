/*
 * Builds the action panel's tracking tab. It creates one item per value of the item-state enum and
 * listens for unit add, remove and state-change events. It reports the moving unit with the least
 * remaining time as progress, and shows a badge counting moving enemy troops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelTrackingContext : BaseActionPanelTabContext
	{
		#region Properties

		public readonly ContextList<ActionPanelTrackingItemContext> Items = new ContextList<ActionPanelTrackingItemContext>();

		#endregion
		#region Construct & Destruct

		public ActionPanelTrackingContext()
		{ }

		#endregion
		#region Overrriden methods

		protected override void Initialize(UserReadGuard user)
		{
			// Fills the list with every declared state value, so a new enum value yields a new
			// item.
			Items.Set((ActionPanelTrackingItemContext.States[])Enum.GetValues(typeof(ActionPanelTrackingItemContext.States)));
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);

			// Unit additions, removals and state changes can all alter both the nearest unit and
			// the badge count.
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);
		}

		protected override ProgressInfo GetNearest(UserReadGuard user)
		{
			List<Unit> units = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All);
			TimeSpan min_time = new TimeSpan();
			Unit nearest = null;
			for (int i = 0; i < units.Count; i++)
			{
				Unit unit = units[i];
				if (unit == null)
					continue;

				if (unit.LeftTime == null)
					continue;

				// The null check lets the first timed unit win despite the zero starting minimum;
				// with left times 5s then 3s, the 3s unit is kept, and ties keep the earlier unit.
				if (nearest == null || unit.LeftTime.Value < min_time)
				{
					min_time = unit.LeftTime.Value;
					nearest = unit;
				}
			}
			// If no moving unit has a left time, null is passed.
			return new UnitProgressInfo(nearest);
		}

		protected override string GetBage(UserReadGuard user)
		{
			List<Unit> units = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving, UnitFilterOwnerId.Enemy, TroopsOrderId.All);
			// An empty string hides the badge when no enemy troops are moving.
			return (units.Count > 0) ? units.Count.ToString(CultureInfo.InvariantCulture) : String.Empty;
		}

		#endregion
	}
}
