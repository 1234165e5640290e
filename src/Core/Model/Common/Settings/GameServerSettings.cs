using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.HttpServer.Failover;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary> Configuration of Game server and user. </summary>
    public class GameServerSettings
    {
        #region Properties

        public int GameId { get; private set; }

        public string ClusterGroup { get; private set; }

        public GameCluster Cluster;

        public GameServerCredentials Credentials;

        public ServerSegmentSettings Segments;

        public bool UseSecureConnection;

        public string ContentUrl { get; private set; }

        public bool AutoRefreshEnabled;

        public int UserRefreshTimeoutSec;

        #endregion

        /// <summary>
        /// Only version and locale are known up front. Everything else is filled by the two Update
        /// overloads.
        /// </summary>
        public GameServerSettings(string clientVersion, string locale)
        {
            Credentials = new GameServerCredentials
            {
                ClientVersion = clientVersion,
                Locale = locale
            };
        }

        public string ContentAddress { set { ContentUrl = "http://" + value; } }

        #region Vars init

        /// <summary>
        /// Reads UseSecureConnection as left by Update(AuthenticateCmd.Output), so that call must
        /// come first for https segment URLs.
        /// </summary>
        public void Update(SignInResultDto dto)
        {
            Credentials.Update(dto);
            Segments = new ServerSegmentSettings(dto.ServerAddresses, dto.SegmentId, UseSecureConnection);
            GameId = dto.GameId;
            ClusterGroup = dto.ClusterGroup;
            AutoRefreshEnabled = dto.AutoRefreshEnabled;
            // Integer division truncates: 2500 ms becomes 2 s, and anything under 1000 ms becomes
            // 0.
            UserRefreshTimeoutSec = (int)(dto.RefreshTimeoutMs / 1000);
            ContentAddress = dto.ContentAddress;

            // Each sign-in update also re-initializes the failover handler as a side effect.
            FailoverSettings clientSettings = FailoverSettings.Create(dto);
            HttpFailoverByGameServer.Initalize(clientSettings);
        }

        public void Update(AuthenticateCmd.Output dto)
        {
            List<GameCluster> clusters = AppModel.Auth.GetClusters();
            int? clusterId = AppModel.Auth.GetCurrentClusterId();

            // Without a current cluster id nothing matches, so the throw below fires.
            Cluster = clusters.FirstOrDefault(cluster => cluster.Id == clusterId && clusterId.HasValue);
            if (Cluster == null)
            {
                throw new NullReferenceException("Cant find currnet cluster data in AuthenticateCmd result");
            }

            Credentials.Update(dto);
            UseSecureConnection = dto.Success.UseSecureConnection;
            // Next(Count) picks an index from 0 to Count - 1.
            Segments = new ServerSegmentSettings(Cluster.SegmentAddresses, new Random().Next(Cluster.SegmentAddresses.Count), UseSecureConnection);
        }
        #endregion
    }
}
