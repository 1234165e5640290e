using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
	/// <summary>
	/// The alliance flag of the running flags tournament as the alliance city shows it: whether
	/// the own flag is at home, which alliance holds it otherwise, and the other alliances' flags
	/// held in the city with their points. Hidden while no flags tournament runs.
	/// </summary>
	public class InfoAllianceFlagContext : RefreshableContext
	{
		public readonly BoolProperty IsVisible = new BoolProperty();
		public readonly BoolProperty IsOwnFlagInCity = new BoolProperty();
		public readonly StringProperty OwnFlagHolderName = new StringProperty();
		public readonly IntProperty CapturedFlagsCount = new IntProperty();
		public readonly DoubleProperty CapturedFlagsPoints = new DoubleProperty();

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Alliance.City.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			var flags = user.Alliance.City.TournamentFlags;
			IsVisible.Set(flags != null && user.Alliance.Tactics.GetActiveTournamentPrototypeId() != null);
			if (!IsVisible.Value)
				return;

			var allianceId = user.Alliance.Id;
			IsOwnFlagInCity.Set(user.Alliance.City.IsAllianceFlagInCity);

			var captured = flags.Where(f => f.OwnerAllianceId != allianceId).ToList();
			CapturedFlagsCount.Set(captured.Count);
			CapturedFlagsPoints.Set(captured.Sum(f => f.Points));

			// The own flag's holder is known from the flag locations; a holder without a loaded
			// note shows no name.
			var locations = user.Alliance.City.TournamentFlagsLocations;
			var holderId = IsOwnFlagInCity.Value || locations == null
				? (long?)null
				: locations.Select(l => (long?)l.CurrentLocationAllianceId).FirstOrDefault(id => id != allianceId);
			var holder = holderId.HasValue ? AppModel.AllianceNotes[holderId.Value] : null;
			OwnFlagHolderName.Set(holder != null ? holder.Name : string.Empty);
		}
	}
}
