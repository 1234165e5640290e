/*
 * Checks whether the current user may send an alliance help request of a given type. If a check
 * fails, it shows a localized message box that can lead to the embassy form; if none fails, the
 * caller opens the matching help popup. The checks read the user model inside a read guard, and
 * the dialog opens only after that guard is disposed. OpenAllianceHelpRequestPopup runs the checks
 * first and stops when an alert appeared.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	public static class AllianceHelpRequestsHelper
	{
		/// <summary>
		/// Types listed here skip the second group of checks (newbie protection, per-target limit,
		/// permissions). Only Buildings is listed, so every other type gets those checks.
		/// </summary>
		static readonly AllianceHelpRequestTypeId[] DevelopmentHelpRequestTypes =
		{
			AllianceHelpRequestTypeId.Buildings
		};

		/// <summary>
		/// Returns true when an alert was shown and false when no check failed. A later check
		/// overwrites an earlier message. For example, an AttackTower request past the daily limit,
		/// with IsLimitReached false and no permission, shows the no-permission text.
		/// </summary>
		public static bool TryOpenAllianceHelpRequestAlert(AllianceHelpRequestTypeId typeId, long? targetId = null)
		{
			var errorMessageLocalize = string.Empty;
			using (var readGuard = AppModel.ReadUserOrUseCurrent())
			{
				switch (typeId)
				{
					case AllianceHelpRequestTypeId.Buildings:
						var responsesLimitIsReached = readGuard.Alliance.Help.CheckResponsesGivenLimitReached();
						if (responsesLimitIsReached)
						{
							errorMessageLocalize = "forms-embassyForm-constructionHelpRequests-perDayResponsesLimitReached";
						}
						break;
					case AllianceHelpRequestTypeId.AttackSector:
					case AllianceHelpRequestTypeId.AttackTower:
					case AllianceHelpRequestTypeId.AttackAllianceCity:
						var attackRequestLimitIsReached = readGuard.Alliance.Help.CheckAttackRequestsLimitReached();
						if (attackRequestLimitIsReached)
						{
							errorMessageLocalize = "popup-globalMapMenu-allianceHelpRequest-cannotSendRequest-requestsLimitPerDayWasReached";
						}
						break;
				}

				if (!DevelopmentHelpRequestTypes.Contains(typeId))
				{
					// This else-if chain stops at its first match, so at most one of these
					// messages replaces the one set by the switch.
					if (typeId == AllianceHelpRequestTypeId.AttackSector
						&& targetId.HasValue
						&& !readGuard.Units.CanAttack(AppModel.UserNotes[targetId.Value]))
					{
						errorMessageLocalize = "popup-globalMapMenu-allianceHelpRequest-cannotSendRequest-targetUserInNewbie";
					}
					else if (typeId == AllianceHelpRequestTypeId.AttackAllianceCity
						&& targetId.HasValue
						&& AppModel.LocationNotes.IsAllianceCitiesUnderNoviceProtection(new[] { targetId.Value }))
					{
						errorMessageLocalize = "popup-globalMapMenu-allianceHelpRequest-cannotSendRequest-targetAllianceCityInNewbie";
					}
					else if (readGuard.Alliance.Help.IsLimitReached(typeId, targetId))
					{
						errorMessageLocalize = "popup-globalMapMenu-allianceHelpRequest-cannotSendRequest-limitIsReahed";
					}
					else if (!readGuard.Alliance.Help.HasRequestPermissions(typeId))
					{
						errorMessageLocalize = "popup-globalMapMenu-allianceHelpRequest-cannotSendRequest-noPermission";
					}
				}
			}

			// An empty message means every check passed, so no dialog is shown.
			if (string.IsNullOrEmpty(errorMessageLocalize))
			{
				return false;
			}

			var buttonText = Localizer.Instance.Localize("popup-allianceHelpRequst-validation-button-goToRequests");
			AppViewModel.Dialogs.OpenMessageBox(
				Localizer.Instance.Localize(errorMessageLocalize),
				DialogResult.Ok | DialogResult.Cancel,
				true,
				result =>
				{
					// Only a Cancel result acts: it opens the embassy form with a state built from
					// this request type. Ok does nothing here.
					if (result == DialogResult.Cancel)
					{
						AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(typeId));
					}
				},
				buttonText,
				null,
				false,
				ButtonColor.Red);

			return true;
		}

		public static void OpenAllianceHelpRequestPopup(AllianceHelpRequestTypeId helpRequestType, long? targetId)
		{
			// A shown alert stands in for the popup, so nothing else opens.
			var isAlert = TryOpenAllianceHelpRequestAlert(helpRequestType, targetId);
			if (isAlert)
			{
				return;
			}
			// Buildings and any other type not listed open no popup.
			switch (helpRequestType)
			{
				case AllianceHelpRequestTypeId.AttackSector:
				case AllianceHelpRequestTypeId.AttackTower:
				case AllianceHelpRequestTypeId.AttackAllianceCity:
					AppViewModel.Popups.Open(PopupType.AttackAllianceHelpPopup, new AllianceHelpPopupBaseContext.State(helpRequestType, targetId));
					break;

				case AllianceHelpRequestTypeId.Reinforcement:
					AppViewModel.Popups.Open(PopupType.ReinforcementAllianceHelpPopup);
					break;
			}
		}
	}
}
