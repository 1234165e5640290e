/*
 * Builds the list of the current user's troops stationed in other sectors, along with an empty
 * flag and a loading flag. Subscribing enables the unit add, remove and state-change events. If
 * the user is in an alliance, it also starts loading locations for the alliance's occupied towers.
 * While any location load runs, Refresh does nothing, and each finished load marks the context
 * dirty so the list is rebuilt.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Helpers;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.UnitsAtFront
{
	public class UnitsAtFrontContext : RefreshableContext
	{
		public readonly Collection<TroopInSectorItemContext> UnitsAtFrontList = new Collection<TroopInSectorItemContext>();
		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		public UnitsAtFrontContext()
		{
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);

			if (user.Alliance.UserAllianceId.HasValue)
				LoadOwnLocations(user);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// wait while loading locations
			if (IsLoading)
				return;

			var units = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InOtherSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.All);
			// LoadLocations is passed to the helper as a callback, so building the list can
			// trigger a locations load; its completion marks this context dirty and causes another
			// Refresh.
			var troopsList = UnitHelper.CreateAllyUnitsList(user, units, TroopsHelpers.TroopsFilterCategories.ThisUserInOtherSector, LoadLocations, true, true);
			UnitsAtFrontList.Set(user, troopsList);

			IsEmpty.Set(UnitsAtFrontList.Count == 0);
		}

		void LoadOwnLocations(UserReadGuard user)
		{
			var towerIds = user.Alliance.Towers.OccupiedTowerIds;
			// With no occupied towers there is nothing to load, so IsLoading stays false and
			// Refresh proceeds at once.
			if (towerIds == null || towerIds.Count == 0)
				return;

			var cmd = new GetOwnLocationsCmd(towerIds);
			cmd.IfStarting(_ => { IsLoading.Set(true); })
				.IfFinished(_ => { IsLoading.Set(false); MarkAsDirty(); })
				.Execute();
		}

		protected void LoadLocations()
		{
			var cmd = new GetLocationsCmd();
			cmd.IfStarting(_ => { IsLoading.Set(true); })
				.IfFinished(_ => { IsLoading.Set(false); MarkAsDirty(); })
				.Execute();
		}
	}
}
