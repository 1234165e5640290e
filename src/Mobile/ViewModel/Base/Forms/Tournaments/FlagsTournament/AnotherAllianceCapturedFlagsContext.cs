/*
 * Shows the tournament flags captured around another alliance's city. Set finds the alliance's
 * note and city location, stores the city id and the active tournament prototype, then passes them
 * to the base Set. Subscribe then refreshes when that city's location note changes. The user's own
 * alliance's flags are listed last.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Mobile.ViewModel.Base.Helpers;
	using Assets.Core.Model;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;

	public class AnotherAllianceCapturedFlagsContext : AllianceCapturedFlagsBaseContext
	{
		public AnotherAllianceCapturedFlagsContext()
		{
		}
		
		public void Set(UserReadGuard user, long allianceId)
		{
			var note = AppModel.AllianceNotes[allianceId];
			if (note == null || note.AllianceCityId == null)
			{
				return;
			}

			// Location notes are keyed by the absolute value of the city id.
			var location = AppModel.LocationNotes[Math.Abs(note.AllianceCityId.Value)];
			if (location == null || !location.IsCity)
			{
				return;
			}

			this.AllianceCityId = note.AllianceCityId.Value;

			this.ProtypeId = user.Alliance.Tactics.GetActiveTournamentPrototypeId();
			if (this.ProtypeId == null)
			{
				return;
			}

			this.Set(user, this.ProtypeId.Value, allianceId);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);

			// Without a city there is no note to watch, so only the base subscriptions apply.
			if (this.AllianceCityId == null)
			{
				return;
			}

			this.Subscriber.Enable(AppModel.LocationNotes.NoteChanged, id => Math.Abs(this.AllianceCityId.Value) == id);
		}

		protected override IEnumerable<AllianceFlagsItemContext.Params> GetAllianceFlagsItemParams(UserReadGuard user, int prototypeId)
		{
			IEnumerable<AllianceCityFlag> flagList = this.GetFlagsList(user, prototypeId);
			
			if (flagList == null)
			{
				return null;
			}

			// OrderBy on a bool puts false first, so flags owned by the user's alliance go last;
			// other flags keep their order.
			flagList = flagList.OrderBy(f => f.OwnerAllianceId == user.Alliance.Id);
			return TournamentHelper.GetCapturedFlagsParams(user, flagList, prototypeId, null);
		}
	}
}
