/*
 * Drives the military teleport confirmation popup: it shows the current user's note, checks that
 * the needed teleport item exists, and then either teleports or hands off to the
 * teleport-unavailable popup. OnMove is the entry point, and it calls ChangeMapPosition only when
 * the item check passes.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryTeleportActionPopupContext : BaseTeleportActionPopupContext
    {
        public readonly UserNoteContext
            User = new UserNoteContext();

        protected override void Set()
        {
            base.Set();

            User.Set(Core.Model.AppModel.UserNotes[Core.Model.AppModel.UserId]);
        }

        protected override void ChangeMapPosition()
        {
            var isResidencePosition = CurrentState.IsDirectTeleport;
            var cmd = new TeleportV2Cmd(CurrentState.Position, !isResidencePosition);

            // The IfOk callback opens the unavailable popup with the random teleport result info
            // type when the command succeeds. OnUseTeleport is invoked right after Execute
            // returns, without checking the result.
            cmd.IfOk(c => AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                new MilitaryTeleportationUnavailablePopupContext.State(TeleportInfoType.RandomTeleportResultInfo))).Execute();

            if (CurrentState.OnUseTeleport != null)
                CurrentState.OnUseTeleport();
        }

        protected override string GetMapPosition() => LocationsHelper.GetMapPosString(CurrentState.Position);

        public void OnMove()
        {
            if (CurrentState == null)
                return;

            bool haveTeleport;

            // The read guard is disposed before any popup opens or any command runs. The item
            // check uses the same negated IsDirectTeleport flag that ChangeMapPosition passes to
            // TeleportV2Cmd.
            using (var user = Core.Model.AppModel.ReadUser())
                haveTeleport = TeleportHelper.CheckTeleportItemExistance(user, !CurrentState.IsDirectTeleport);

            if (!haveTeleport)
            {
                ClosePopup();

                // Passing the callback and position lets the unavailable popup teleport to the
                // same spot through its own UseTeleportCmd.
                AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                    new MilitaryTeleportationUnavailablePopupContext.State(TeleportInfoType.ItemInfo,
                        CurrentState.OnUseTeleport, CurrentState.Position));

                return;
            }

            ChangeMapPosition();
            ClosePopup();
        }
    }
}
