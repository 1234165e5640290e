using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
	/// <summary>
	/// Lists the units on their way, the player's own first and then those coming to the player;
	/// the first row of each group carries the group's size. Refresh does nothing while a
	/// locations command is running, and the list is rebuilt when that command finishes.
	/// </summary>
	public class MovingUnitsContext : RefreshableContext
	{
		public readonly Collection<MovingUnitItemContext> MovingUnitsList = new Collection<MovingUnitItemContext>();
		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// wait while loading locations
			if (IsLoading)
				return;

			var units = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All);
			var own = units.Where(u => u.OwnerUserId == AppModel.UserId).ToList();
			var others = units.Where(u => u.OwnerUserId != AppModel.UserId).ToList();

			var states = new List<MovingUnitItemContext.State>();
			AddGroup(states, own, 0);
			AddGroup(states, others, 1);
			MovingUnitsList.Set(user, states);

			IsEmpty.Set(MovingUnitsList.Count == 0);
		}

		private void AddGroup(List<MovingUnitItemContext.State> states, List<Unit> units, int groupType)
		{
			for (var i = 0; i < units.Count; i++)
			{
				states.Add(new MovingUnitItemContext.State
				{
					IsFirst = i == 0,
					GroupType = groupType,
					Count = units.Count,
					Unit = units[i],
					Action = LoadLocations
				});
			}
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
