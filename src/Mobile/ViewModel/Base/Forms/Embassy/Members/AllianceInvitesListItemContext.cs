/*
 * Presents one alliance invitation as a list row. Set looks up the invited user and the inviter in
 * the app-wide user notes to fill the names and avatar, and marks whether the current user is a
 * leader or deputy. OnDecline sends a cancel command for the stored invitation and raises OnChange
 * when it succeeds. Set must run before OnDecline, because OnDecline uses the invitation that Set
 * stored.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceInvitesListItemContext : SimpleContext, ISettableContext2<AllianceInvitation>
    {
        private AllianceInvitation _invite;

        /// <summary>
        /// Blocks a second cancel while one is running. It is set when the command starts and
        /// cleared when it finishes.
        /// </summary>
        private bool _isCancelling;

        public readonly StringProperty Name = new StringProperty();

        public readonly AvatarContext AvatarContext = new AvatarContext();

        public readonly StringProperty InvitedUserName = new StringProperty();

        public readonly BoolProperty HasPermissions = new BoolProperty();

        public EventNoExcept OnChange = new EventNoExcept(null);

        public void Set(UserReadGuard user, AllianceInvitation invite)
        {
            _invite = invite;

            var userNote = AppModel.UserNotes[invite.UserId];
            var inviterUserNote = AppModel.UserNotes[invite.InviterUserId];

            // If a note is missing, the previous name and avatar stay in place.
            if (userNote != null)
            {
                Name.Set(userNote.SectorName);
                AvatarContext.Set(userNote);
            }

            if (inviterUserNote != null)
                InvitedUserName.Set(inviterUserNote.SectorName);

            // If the user has no rank, HasPermissions keeps its previous value.
            if (user.Alliance.UserRankId != null)
                HasPermissions.Set(user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader ||
                                   user.Alliance.UserRankId.Value == AllianceMemberRankId.Deputy);
        }

        public void OnDecline()
        {
            if (_isCancelling) return;

            var cmd = new CancelAllianceInvitationCmd(_invite);

            cmd.IfStarting(x => _isCancelling = true)
                .IfOk(x =>
                {
                    if (OnChange != null)
                        OnChange.Enqueue();
                })
                .IfFinished(x => _isCancelling = false)
                .Execute();
        }
    }
}
