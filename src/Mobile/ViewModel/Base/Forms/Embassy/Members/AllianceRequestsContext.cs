/*
 * Lists the pending join requests of the viewer's alliance. Subscribe enables the membership
 * RequestsChanged event on the base Subscriber, and Refresh rebuilds the rows from the current
 * request list. Declining all requests marks the context dirty once the command succeeds.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceRequestsContext : RefreshableContext
    {
        public readonly ContextList<AllianceRequestsListItemContext> Requests = new ContextList<AllianceRequestsListItemContext>();
        public readonly BoolProperty IsEmptyList = new BoolProperty();
        public readonly BoolProperty ShowDiscardButton = new BoolProperty();

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.Membership.RequestsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Clearing first means an empty request list leaves no stale rows.
            Requests.Clear();
            var requests = user.Alliance.Membership.Requests;
            if (requests.Count > 0)
            {
                Requests.Set(user, user.Alliance.Membership.Requests);
                IsEmptyList.Set(false);
            }
            else
            {
                IsEmptyList.Set(true);
            }
            // Only a Leader or Deputy sees the discard button; a null rank hides it.
            ShowDiscardButton.Set(user.Alliance.UserRankId != null && (user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader || user.Alliance.UserRankId.Value == AllianceMemberRankId.Deputy));
        }

        public void OnDeclineAllClick()
        {
            // MarkAsDirty runs only on success, so a failed decline leaves the list as it is.
            new DeclineAllAllianceRequestsCmd().IfOk(cmd => MarkAsDirty()).Execute();
        }
    }
}
