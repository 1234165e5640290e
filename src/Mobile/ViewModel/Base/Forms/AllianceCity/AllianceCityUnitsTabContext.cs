using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Helpers;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
	/// <summary>
	/// Lists the alliance members' troops stationed in the alliance city. Refresh does nothing
	/// while a locations command is running, and the list is rebuilt when that command finishes.
	/// </summary>
	public class AllianceCityUnitsTabContext : RefreshableContext
	{
		public readonly Collection<TroopInSectorItemContext> UnitsList = new Collection<TroopInSectorItemContext>();
		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Alliance.City.OnChanged);
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// wait while loading locations
			if (IsLoading)
				return;

			// Only units that have arrived count as the city's garrison.
			var units = user.Alliance.City.GetUnits().Where(u => u.StateInTargetSector != null && u.TroopsPayload != null).ToList();
			UnitsList.Set(user, UnitHelper.CreateAllyUnitsList(user, units, TroopsHelpers.TroopsFilterCategories.AllyUnitInAllianceCity, LoadLocations));

			IsEmpty.Set(UnitsList.Count == 0);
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
