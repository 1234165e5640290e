/*
 * Supplies the note-specific parts of the teleportation-unavailable popup. The state carries the
 * info type, or an action for the other constructor, together with an optional target note. The
 * base class calls UseTeleportCmd to teleport to that note and ValidateMapPos to test the target.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay;
using System;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class TeleportationUnavailablePopupContext : BaseTeleportationUnavailablePopupContext<TeleportationUnavailablePopupContext.State>
    {
        #region State
        public class State : BaseState
        {
            public UserNote Note;

            public State()
            {

            }

            /// <summary>
            /// The note defaults to null, so callers that only report the missing item kind can
            /// leave it out.
            /// </summary>
            public State(TeleportInfoType type, UserNote note = null)
                : base(type)
            {
                Note = note;
            }

            public State(Action onUseACTeleportAction) : base(onUseACTeleportAction){ }
        };

        #endregion

        #region Init
        public TeleportationUnavailablePopupContext()
        {
        }
        #endregion

        #region Interface implementation
        protected override void UseTeleportCmd()
        {
            // The note and its position are read without a check, so this relies on a note being
            // present.
            new TeleportCmd(CurrentState.Note.Id, CurrentState.Note.MapPos).Execute();
        }

        protected override bool ValidateMapPos()
        {
            // Returns true when there is no note or the note has no map position. It returns false
            // only when a full target exists.
            return CurrentState.Note == null || CurrentState.Note.MapPos == null;
        }
        #endregion
    }
}
