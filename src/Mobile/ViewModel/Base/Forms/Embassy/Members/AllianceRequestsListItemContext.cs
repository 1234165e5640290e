/*
 * Backs one join-request row. It shows the requesting user's note and lets the viewer accept or
 * decline that stored request through alliance commands.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceRequestsListItemContext : SimpleContext, ISettableContext2<AllianceRequest>
    {
        private UserNote _userNote;
        public readonly UserNoteContext User = new UserNoteContext();
        private AllianceRequest _request;
        public readonly BoolProperty HasPermissions = new BoolProperty();

        public void Set(UserReadGuard user, AllianceRequest request)
        {
            _request = request;
            _userNote = AppModel.UserNotes[_request.UserId];
            User.Set(_userNote);

            // With no rank, HasPermissions keeps whatever value it had before.
            if (user.Alliance.UserRankId.HasValue)
            {
                // Only a Leader or Deputy may accept or decline.
                HasPermissions.Set(user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader ||
                                   user.Alliance.UserRankId.Value == AllianceMemberRankId.Deputy );
            }
        }

        public void OnDecline()
        {
            // Both handlers act on the request stored by the last Set call.
            new DeclineAllianceRequestCmd(_request).Execute();
        }

        public void OnAccept()
        {
            new AcceptAllianceRequestCmd(_request).Execute();
        }
    }
}
