/*
 * Keeps a list of the user's pending alliance invitations in step with the model. Subscribe
 * registers the membership invitations-changed event, and Refresh rebuilds the Invites items from
 * the current invitations and sets the empty flag.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceInvitesContext : RefreshableContext
    {
        public readonly ContextList<AllianceInvitesListItemContext> Invites = new ContextList<AllianceInvitesListItemContext>();

        /// <summary>
        /// Set to true on each refresh when there are no invitations, otherwise false.
        /// </summary>
        public readonly BoolProperty IsEmptyList = new BoolProperty();


        protected override void Subscribe(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.Membership.IvitationsChanged);
        }

        protected override void Refresh(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            var invites = user.Alliance.Membership.Invitations;

            ContextListSetterExtensions.Set(Invites, user, user.Alliance.Membership.Invitations);

            IsEmptyList.Set(invites.Count == 0);
        }
    }
}
