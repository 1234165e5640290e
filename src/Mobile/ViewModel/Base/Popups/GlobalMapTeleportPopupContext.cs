/*
 * Drives the popup for a map portal described by a UserNote. Set fills the name, button text,
 * coordinates and state id, returning early when the note is null. Click acts only on InactiveFree
 * portals. It checks teleport availability and the teleport time limit, then opens
 * TeleportActionPopup as a direct teleport. Every other path just closes this popup.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class GlobalMapTeleportPopupContext : PopupContext<GlobalMapTeleportPopupContext.State>
    {
        public class State
        {
            public UserNote Note;
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty Coordinats = new StringProperty();
        /// <summary>
        /// The raw MapStateId cast to int, so the view can switch on it.
        /// </summary>
        public readonly IntProperty MapStateId = new IntProperty();

        protected override void Set()
        {
            if (CurrentState.Note == null)
            {
                return;
            }

            // The note id fills the localized name template, giving a numbered portal name.
            Name.Set(string.Format(Localizer.Instance.Localize("popups-globalMapTeleport-portalNameWithNumber"),
                CurrentState.Note.Id));

            ButtonText.Set(GetButtonText(CurrentState.Note));
            // InactiveLocked portals show an "unavailable" message in place of coordinates.
            Coordinats.Set(CurrentState.Note.MapStateId != Assets.Core.Model.Gameplay.Map.MapStateId.InactiveLocked
                ? LocationsHelper.GetMapPosString(CurrentState.Note.MapPos)
                : Localizer.Instance.Localize("popups-globalMapTeleport-portalUnavailable-message"));
            MapStateId.Set((int) CurrentState.Note.MapStateId);
        }

        /// <summary>
        /// Static, so other code can compute the label from a note. A null note gives an empty
        /// string, InactiveLocked gives the OK text, and every other state gives the jump text.
        /// </summary>
        public static string GetButtonText(UserNote note)
        {
            if (note == null)
            {
                return string.Empty;
            }
            switch (note.MapStateId)
            {
                case Assets.Core.Model.Gameplay.Map.MapStateId.InactiveLocked:
                {
                    return Localizer.Instance.Localize("global-app_ok");
                }
                default:
                {
                    return Localizer.Instance.Localize("popups-globalMapTeleport-button-jumphHere");
                }
            }
        }

        public void Click()
        {
            if (CurrentState == null || CurrentState.Note == null)
            {
                return;
            }
            // Only InactiveFree portals lead to a teleport. Any other state, such as
            // InactiveLocked whose button reads OK, falls through to close.
            if (CurrentState.Note.MapStateId == Assets.Core.Model.Gameplay.Map.MapStateId.InactiveFree)
            {
                using (var user = AppModel.ReadUser())
                {
                    // If either check fails, the popup closes without opening the teleport action.
                    if (!TeleportHelper.CheckTeleportationAvailability(user) || !TeleportHelper.CheckTeleportTimeLimitAvailability(user, true))
                    {
                        ClosePopup();
                        return;
                    }
                }

                AppViewModel.Popups.Open(PopupType.TeleportActionPopup, new BaseTeleportActionPopupContext.State
                {
                    Note = CurrentState.Note,
                    Position = CurrentState.Note.MapPos,
                    IsDirectTeleport = true
                });
            }

            ClosePopup();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
