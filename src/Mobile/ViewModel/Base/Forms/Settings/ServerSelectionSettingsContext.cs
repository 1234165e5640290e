/*
 * Loads the list of game server clusters and turns it into server selection rows. Refresh starts
 * GetClustersInfoCmd with IsLoading on. When the command finishes, FillServers clears IsLoading
 * whatever the outcome and reads the clusters from AppModel.Auth. It sorts them by ascending id
 * and sets ServersList with one Params per cluster, each holding that cluster's device user.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay.Users;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class ServerSelectionSettingsContext : RefreshableContext
    {
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly ContextList<ServerSelectionItemContext> ServersList = new ContextList<ServerSelectionItemContext>();

        #region Construction
		protected override void Refresh(UserReadGuard user)
		{
            LoadClusters();
		}
        #endregion

        #region ServerInfo loading
        void LoadClusters()
        {
            IsLoading.Set(true);
            var cmd = new GetClustersInfoCmd(true);

            // IfFinished is used, so the loading flag is cleared and the list is rebuilt even if
            // the command fails.
            cmd.IfFinished(FillServers).Execute();
        }

        void FillServers()
        {
            IsLoading.Set(false);

            var servers = AppModel.Auth.GetClusters();

            if (servers == null)
            {
                // If there is no cluster list, ServersList keeps its previous rows.
                return;
            }

            // The sort is done in place on the returned list, so for example ids 3, 1, 2 become
            // rows 1, 2, 3.
            servers.Sort((r, l) => r.Id.CompareTo(l.Id));

            ServersList.Set(servers.Select(c =>
                new ServerSelectionItemContext.Params
                {
                    ServerInfo = c,
                    DeviceUser = AppModel.Auth.GetDeviceUser(c.Id),
                }));
        }
        #endregion

    }
}
