/*
 * Fills the display properties for one game server cluster and, when a user note is given, for the
 * player's record on that cluster. It also holds a list of social invitations. The parameterless
 * Set resolves the current cluster and the current user's note, then passes them to the Set
 * overload that takes a cluster. SetInvitesList rebuilds Invitations from the Facebook and Viber
 * invites of whichever networks are connected. OpenSettings jumps to the server settings tab.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Core.ViewModel.Common.Navigation;


namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class ServerInfoContext : SimpleContext
    {
        public readonly IntProperty ServerNumber = new IntProperty();
        public readonly StringProperty ServerName = new StringProperty();
        public readonly StringProperty ServerLocalName = new StringProperty();
        public readonly StringProperty ServerPopulation = new StringProperty();
        public readonly IntProperty ServerPoupulationTypeId = new IntProperty();
        public readonly BoolProperty IsUserExist = new BoolProperty();
        public readonly UserNoteContext User = new UserNoteContext();
        public readonly BoolProperty UserHasAlliance = new BoolProperty();

        public readonly ContextList<InvitationItemContext> Invitations = new ContextList<InvitationItemContext>();
        public readonly InvitationItemContext LastInvitation = new InvitationItemContext();

        #region Actions

        public void Set()
        {
            var serverId = AppModel.Auth.GetCurrentClusterId();
            // With no current cluster id, every property keeps its previous value.
            if (!serverId.HasValue) return;
            var servers = AppModel.Auth.GetClusters();
            // If no cluster matches the id, FirstOrDefault yields null, and the overload then
            // returns without changes.
            Set(servers.FirstOrDefault(c => c.Id == serverId.Value), AppModel.UserNotes[AppModel.UserId]);
        }

        public void Set(GameCluster serverInfo, UserNote note = null)
        {
            // A missing cluster or missing details leaves the server properties and the user
            // properties unchanged.
            if (serverInfo == null || serverInfo.Details == null) return;
            ServerName.Set(serverInfo.Details.Name);
            ServerNumber.Set(serverInfo.Id);
            ServerLocalName.Set(serverInfo.Details.Locale);
            ServerPopulation.Set(serverInfo.Details.GetLocalizedPopulation());
            ServerPoupulationTypeId.Set(serverInfo.Details.Population);

            if (note != null)
            {
                IsUserExist.Set(true);
                // The note is bound together with the cluster id, so the player's data is tied to
                // this server.
                User.SetStatic(note, serverInfo.Id);
                UserHasAlliance.Set(note.AllianceId.HasValue);
            }
            else
            {
                IsUserExist.Set(false);
                // Without a note, the user block and the flags are reset, so data from an earlier
                // Set is not left on screen.
                User.Set((UserNote)null);
                UserHasAlliance.Set(false);
            }
        }

        public void SetInvitesList()
        {
            // The list is cleared first, so a network with no connection contributes nothing.
            Invitations.Clear();
            if (AppViewModel.Facebook.IsConnected)
            {
                AddRange(AppModel.Social.Facebook.Invites);
            }
            if (AppViewModel.Viber.IsConnected)
            {
                // Viber is handled after Facebook. When both are connected and Viber's list is not
                // null, LastInvitation ends up taken from Viber's items.
                AddRange(AppModel.Social.Viber.Invites);
            }
        }

        private void AddRange(IEnumerable<ViralityInvite> items)
        {
            // A null list is skipped, leaving Invitations and LastInvitation as they were.
            if (items == null) return;
            Invitations.Set(items);
            // An empty list gives a null LastOrDefault, which is passed on to LastInvitation.
            LastInvitation.Set(items.LastOrDefault());
        }

        public void OpenSettings()
        {
            AppViewModel.Forms.Open(FormType.SettingsForm,
                new SettingsContext.State
                {
                    TabToOpen = SettingsContext.Tab.VariaSettings,
                    VariaSettingsState = new VariaSettingsContext.State { TabToOpen = VariaSettingsContext.Tab.ServerSettings }
                });
        }


        #endregion
    }
}
