/*
 * Builds the text of one invitation row from a ViralityInvite. It finds the target cluster by id
 * among the auth clusters and resolves the inviter's name from Facebook friends or Viber notes. It
 * then formats the localized invitation line with the cluster's name, its locale and that inviter
 * name.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Common.SocialInteraction;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class InvitationItemContext : SimpleContext, ISettableContext<ViralityInvite>
    {
        public readonly StringProperty Invitation = new StringProperty();

        public InvitationItemContext()
        {
        }

        public void Set(ViralityInvite invite)
        {
            var clusters = AppModel.Auth.GetClusters();
            // A null invite, no clusters, an unknown cluster id or no resolvable inviter name all
            // return early, leaving Invitation unchanged.
            if (invite == null || clusters == null)
                return;

            var cluster = clusters.FirstOrDefault(c => c.Id == invite.ToCluster);
            string inviterName = GetInviterName(invite);
            if (cluster == null || string.IsNullOrEmpty(inviterName))
                return;

            Invitation.Set(Localizer.Instance.Localize("forms-settings-serverSelection-currentServerControl-invitation-details",
                cluster.Details.Name, cluster.Details.Locale, inviterName));
        }

        private static string GetInviterName(ViralityInvite invite)
        {
            // A set Facebook id takes priority: if no friend matches, the result is null even when
            // a Viber id is also present.
            if (invite.FromFacebookId != null)
            {
                var note = AppModel.Social.Facebook.Friends.FirstOrDefault(f => f.Id == invite.FromFacebookId);
                return note != null ? note.Name : null;
            }
            if (!string.IsNullOrEmpty(invite.FromViberId))
            {
                var viberNote = AppModel.Social.Viber.Notes.GetByViberId(invite.FromViberId);
                return viberNote != null ? viberNote.Name : null;
            }
            return null;
        }
    }
}
