/*
 * Turns teleport state into localized popup text and decides whether a teleport may start. The
 * text getters pick a localization key from a directed/random flag or a TeleportInfoType and pass
 * it through Localizer.Instance; an unmatched enum value yields an empty string. The two
 * availability checks read the user's map and, when a teleport is blocked, open a message box or
 * the unavailable popup themselves before returning false. Callers therefore only need to stop on
 * false, and must not show their own error as well. No state is held; all data comes from the
 * passed UserReadGuard or global singletons.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Popups;


namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class TeleportHelper
    {
        /// <summary>
        /// The flag chooses the directed key when true and the random key when false; the two info
        /// getters below follow the same pattern.
        /// </summary>
        public static string GetActionPopupCaption(bool isDirectedTeleportType)
        {
            var caption = isDirectedTeleportType
                ? "popups-teleportActionPopup-header-directedTeleport"
                : "popups-teleportActionPopup-header-randomTeleport";

            return Localizer.Instance.Localize(caption);
        }

        public static string GetGeneralTeleportInfo(bool isDirectedTeleportType)
        {
            var caption = isDirectedTeleportType
                ? "popups-teleportActionPopup-directedTeleport-generalInfo"
                : "popups-teleportActionPopup-randomTeleport-generalInfo";

            return Localizer.Instance.Localize(caption);
        }

        public static string GetImportantTeleportInfo(bool isDirectedTeleportType)
        {
            var caption = isDirectedTeleportType
                ? "popups-teleportActionPopup-directedTeleport-importantInfo"
                : "popups-teleportActionPopup-randomTeleport-importantInfo";

            return Localizer.Instance.Localize(caption);
        }

        public static bool CheckTeleportItemExistance(UserReadGuard user, bool isRandom)
        {
            // Asks the black market for one of two fixed item ids, one for random teleports and
            // one for directed. The id is chosen by the random flag alone.
            return user.BlackMarket.HasItems(isRandom ? 1701 : 1700);
        }

        public static string GetSectorName(UserNote note)
        {
            // A null note yields an empty name instead of throwing.
            if (note == null) return string.Empty;

            switch (note.MapStateId)
            {
                // Inactive sectors, whether locked or free, show a generic portal name instead of
                // the note's stored SectorName.
                case MapStateId.InactiveLocked:
                case MapStateId.InactiveFree:
                    return Localizer.Instance.Localize("popups-globalMapTeleport-portalName");
                default:
                    return note.SectorName;
            }
        }

        public static string GetTeleportItemPopupInfoText(TeleportInfoType type)
        {
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-information");
                case TeleportInfoType.AllianceCityTeleport:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-allianceCityTeleportInformation");
                case TeleportInfoType.RandomTeleportResultInfo:
                // Random and direct results share one "in progress" text, and the two time-limit
                // types share one "unavailable" text.
                case TeleportInfoType.DirectTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationInProgressInfo");                
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-teleportationUnavailableMessage-timeLimit");
                default:
                    return string.Empty;
            }
        }

        public static string GetTeleportItemPopupButtonText(TeleportInfoType type)
        {
            switch (type)
            {
                // ItemInfo offers cancel, while time-limit and result types offer OK.
                // AllianceCityTeleport has info text and a caption but falls to the default here
                // and gets an empty button label.
                case TeleportInfoType.ItemInfo:
                    return Localizer.Instance.Localize("global-app_cancel");
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                    return Localizer.Instance.Localize("global-app_ok");
                default:
                    return string.Empty;
            }
        }

        public static string GetTeleportItemPopupCaptionText(TeleportInfoType type)
        {
            switch (type)
            {
                // Every listed type except the two result types gets the "teleportation is
                // unavailable" caption.
                case TeleportInfoType.ItemInfo:
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                case TeleportInfoType.AllianceCityTeleport:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationIsUnavailable");
                case TeleportInfoType.RandomTeleportResultInfo:
                case TeleportInfoType.DirectTeleportResultInfo:
                    return Localizer.Instance.Localize("popups-teleportItemInfoPopup-caption-teleportationInProgress");                
                default:
                    return string.Empty;
            }
        }

        public static bool CheckTeleportationAvailability(UserReadGuard user)
        {
            // A teleport is allowed only while the map state is Active. Any other state opens a
            // message box and returns false.
            var availability = user.Map.StateId == MapStateId.Active;
            if (!availability)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-teleportAction-newTeleportationUnavailable-currentSectorIsMoving"));
            }
            return availability;
        }

        public static bool CheckTeleportTimeLimitAvailability(UserReadGuard user, bool isDirectedTeleportType)
        {
            var timeToNextTeleportation = isDirectedTeleportType
                ? user.Map.TimeToNextDirectTeleportation
                : user.Map.TimeToNextRandomTeleportation;

            // A null remaining time, or one of zero or less, counts as available. For example, 30
            // seconds left makes the limit exceeded, so the popup opens and the method returns
            // false.
            var isTimeLimitExceeded = timeToNextTeleportation != null && timeToNextTeleportation.Value.TotalSeconds > 0;

            if (isTimeLimitExceeded)
            {
                AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                    new TeleportationUnavailablePopupContext.State(isDirectedTeleportType ? TeleportInfoType.DirectedTeleportTimeLimit : TeleportInfoType.RandomTeleportTimeLimit, (UserNote)null));
            }
            return !isTimeLimitExceeded;
        }

        public static TimeSpan? GetTimeToNextTeleportation(UserReadGuard user, TeleportInfoType teleportInfoType)
        {
            // Only the two time-limit types map to a countdown, read from the same map properties
            // as the check above. All other types return null.
            switch (teleportInfoType)
            {
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    return user.Map.TimeToNextDirectTeleportation;
                case TeleportInfoType.RandomTeleportTimeLimit:
                    return user.Map.TimeToNextRandomTeleportation;
                default:
                    return null;
            }
        }

        public static string GetTeleportItemDescriptionText(bool isDirectedTeleportType)
        {
            // The localized format is expected to hold one placeholder for the delay.
            var descriptionFormat = Localizer.Instance.Localize("forms-blackMarket-items-teleports-allowedUsageFrequency");
            var settings = AppModel.Settings.Features.SectorTeleportation;
            // Directed teleports use RegularTeleportationDelayDays and random ones use
            // RandomTeleportationDelayDays. For example, a setting of 7 becomes a 7-day TimeSpan
            // before formatting.
            var daysToRevert = TimeSpan.FromDays(isDirectedTeleportType
                ? settings.RegularTeleportationDelayDays
                : settings.RandomTeleportationDelayDays);

            // A missing or empty format returns an empty string rather than calling string.Format
            // on it.
            return !string.IsNullOrEmpty(descriptionFormat)
                ? string.Format(descriptionFormat, FormatHelper.GetDateTimeString(daysToRevert, DateFormatModes.Full, false, false, true))
                : string.Empty;
        }
    }
}
