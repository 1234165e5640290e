/*
 * Handles the popup that confirms a teleport, either to the position of a saved note or of the
 * kind that takes no target. OnMove first checks that the user holds a teleport item of the
 * matching kind. If not, it swaps this popup for the teleportation-unavailable popup. Otherwise it
 * runs the teleport command and closes.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Helpers;


namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class TeleportActionPopupContext : BaseTeleportActionPopupContext
    {
        #region Init
        public TeleportActionPopupContext()
        {
            
        }
        #endregion

        #region Interface implementation

        protected override void ChangeMapPosition()
        {
            var note = CurrentState.Note;
            var isDirectedTeleportType = CurrentState.IsDirectTeleport;

            // A non-directed teleport uses the flag-only constructor. A directed one needs the
            // note's id and map position, so Note must not be null in that case.
            var cmd = !isDirectedTeleportType
                ? new TeleportCmd(true)
                : new TeleportCmd(note.Id, note.MapPos);
            cmd.IfOk(cmd1 => OnOkAction(isDirectedTeleportType)).Execute();
        }

        protected override string GetMapPosition()
        {
            // A missing note passes a null position to the helper rather than throwing.
            return LocationsHelper.GetMapPosString(CurrentState.Note == null ? null : CurrentState.Note.MapPos);
        }
        #endregion

        #region UI Event handlers
        public void OnMove()
        {
            if (CurrentState == null) return;
            bool teleport;
            using (var user = AppModel.ReadUser())
            {
                // The negated flag selects which teleport item kind is checked. The read guard is
                // disposed before any popup changes.
                teleport = TeleportHelper.CheckTeleportItemExistance(user, !CurrentState.IsDirectTeleport);
            }
            if (!teleport)
            {
                ClosePopup();
                AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                    new TeleportationUnavailablePopupContext.State(TeleportInfoType.ItemInfo, CurrentState.Note));
            }
            else
            {
                ChangeMapPosition();
                ClosePopup();
            }
        }
        #endregion
    }
}
