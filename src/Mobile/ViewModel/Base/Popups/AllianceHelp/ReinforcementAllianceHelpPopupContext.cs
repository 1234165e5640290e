/*
 * Supplies the reinforcement variant of the alliance help request popup by filling in the base
 * popup's hooks. These hooks are a title key, the request type, the command built when a request
 * is created, and the alert shown when no new request may be made.
 */
namespace Assets.Mobile.ViewModel.Base.Popups.AllianceHelp
{
	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
	using Assets.Core.Model.Gameplay.Alliances.Help.Data;
	using Assets.Core.ViewModel.Common.Contextes.Core;

	public class ReinforcementAllianceHelpPopupContext : AllianceHelpPopupBaseContext
	{
		#region Fields

		public readonly StringProperty Description = new StringProperty();

		#endregion
		#region Constructors and Destructors

		public ReinforcementAllianceHelpPopupContext()
		{
		}

		#endregion

		protected override string TitleKey
		{
			get
			{
				return "popups-allianceHelpPopupBaseContext-title-reinforcement";
			}
		}

		protected override AllianceHelpRequestTypeId RequestTypeId
		{
			get
			{
				return AllianceHelpRequestTypeId.Reinforcement;
			}
		}

		protected override BaseAddRequestAllianceHelpCmd GetAddRequestCommand()
		{
			// The command takes the base's selected DurationIndex, a fixed true flag and the text
			// from GetDescription.
			return new AddReinforcementAllianceHelpRequestCmd(DurationIndex, true, GetDescription());
		}

		protected override void Refresh(UserReadGuard user)
		{
			// reinforcement doesn't have any input sliders, so you can always click Create button
			CanCreateRequest.Set(true);
		}

		private string GetDescription()
		{
			// Falls back to a localized placeholder when the player left Description null or
			// empty, so an empty field still yields a description.
			return !string.IsNullOrEmpty(Description) ? Description.Value : Localizer.Instance.Localize("popups-allianceHelpBasePopup-reinforcement-tempText");
		}

		protected override bool HasAnyAlerts(UserReadGuard user, out string alertText)
		{
			// When the base reports that no new request is allowed, this returns true with the
			// reinforcement-specific limit text. Otherwise it clears alertText and returns false.
			if (!CanCreateNewRequest(user))
			{
				alertText = Localizer.Instance.Localize("clanHelp-requestItem-alertText-limitReached-reinforcement");
				return true; 
			}

			alertText = string.Empty;
			return false;
		}
	}
}
