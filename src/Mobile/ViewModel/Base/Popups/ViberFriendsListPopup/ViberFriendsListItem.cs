/*
 * Is one row of the list of Viber friends to invite: it holds the friend's note, shows the name
 * and whether an invitation can be sent now. OnInvite goes through the Viber invite flow first,
 * then records the invitation with a server command while the waiting view blocks input. On
 * success, it reports back to the owning list through the callback passed to Set.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Viber;
using Assets.Core.Model.Common.SocialInteraction.Viber.Commands;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using System;

namespace Assets.Mobile.ViewModel.Base.Popups.ViberFriendsListPopup
{
    public class ViberFriendsListItem : SimpleContext
    {
        #region Public properties
        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty CanSendingInvite = new BoolProperty();
        #endregion

        #region Private properties
        private ViberNote _useNote;
        private Action _succeedInvitationCallback;
        #endregion

        #region Init
        public ViberFriendsListItem() { }
        #endregion

        #region Model
        /// <summary>
        /// Set must run before OnInvite, because OnInvite uses the stored note.
        /// </summary>
        public void Set(ViberNote note, Action callback, UserReadGuard user)
        {
            _succeedInvitationCallback = callback;
            _useNote = note;

            Name.Set(note.Name);
            // Invites are allowed when no next invitation time exists, or when it is earlier than
            // the user's normalization time. For example, a next time of 10:00 against a
            // normalization time of 10:05 allows it.
            CanSendingInvite.Set(!note.NextInvitationAvaliable.HasValue || note.NextInvitationAvaliable.Value < user.Normalization.Time);
        }
        #endregion

        #region UI Event handlers
        public void OnInvite()
        {
            // The server command is created only inside the callback handed to the Viber invite
            // flow, so nothing is recorded until that flow calls back.
            AppViewModel.Viber.TryInviteFriend(_useNote, () =>
            {
                new AddViberInvitationCmd(_useNote.Id)
                .IfStarting(cmd =>
                {
                    // The UI is blocked as the command starts, and the finished handler below
                    // unblocks it again.
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                })
                .IfOk(cmd =>
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-viberFriendItem-inviteSuccess"));
                    // The callback is optional and is skipped when null. The list passes one that
                    // clears its search and marks itself dirty.
                    if (_succeedInvitationCallback != null)
                        _succeedInvitationCallback();
                })
                .IfFinished(cmd =>
                {
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                })
                .Execute();
            });
        }
        #endregion
    }
}
