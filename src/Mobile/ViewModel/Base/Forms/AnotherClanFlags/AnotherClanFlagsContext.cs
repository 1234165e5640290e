/*
 * Shows the flags captured by another alliance. Initialize sets the title and help text once, and
 * each Refresh passes the alliance id from the form state to the flags context.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament;

namespace Assets.Mobile.ViewModel.Base.Forms.AnotherClanFlags
{
	public class AnotherClanFlagsContext : FormContext<AnotherClanFlagsContext.State>
	{
		public class State
		{
			public long AllianceId;
		}

		public readonly AnotherAllianceCapturedFlagsContext Flags = new AnotherAllianceCapturedFlagsContext();

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-anotherClanFlags-title");
			HelpText.Set("forms-anotherClanFlags-helperText");
		}

		protected override void Refresh(UserReadGuard user)
		{
			Flags.Set(user, CurrentState.AllianceId);
		}
	}
}
