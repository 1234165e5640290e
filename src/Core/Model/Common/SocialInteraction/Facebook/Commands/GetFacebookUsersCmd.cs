/*
 * Maps Facebook user ids to game accounts and loads notes for the accounts on the current cluster.
 * Execute sends the auth-server request and records a NoteInfo for every Facebook id in the reply.
 * For each NoteInfo it picks the account that lives on the current cluster and passes those social
 * ids to LoadNotes from BaseGetUsersCmd. Completion runs through OnOk, which hands the gathered
 * infos to AppModel.Social.Facebook.Notes. When no notes request is started, OnOk is called
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.AuthServer;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public class GetFacebookUsersCmd : BaseGetUsersCmd
    {
        private class Input
        {
            [JsonAttribute("a")]
            public int AppId;
            [JsonAttribute("f")]
            public long[] FacebookIds;
        }

        /// <summary>
        /// The reply maps each Facebook id to the accounts it has, one entry per cluster.
        /// </summary>
        private class Output
        {
            [JsonAttribute("f")]
            public Dictionary<long, List<ClusterUserId>> FacebookIdToSocialId;
        }

        public class ClusterUserId
        {
            [JsonAttribute("i")]
            public long SocialId;
            [JsonAttribute("c")]
            public int Cluster;
        }

        public class NoteInfo
        {
            public readonly long FacebookId;
            public readonly List<ClusterUserId> Users;

            public NoteInfo(long facebookId, List<ClusterUserId> users)
            {
                FacebookId = facebookId;
                Users = users;
            }
        }
        
        /// <summary>
        /// The inner auth-server request; its OnOk is empty because the outer command handles the
        /// reply in its IfOk callback.
        /// </summary>
        private class RealGetFacebookUsersCmd : AuthCmd<Input, Output>
        {
            public RealGetFacebookUsersCmd(List<long> fbUsers)
            {
                Init("GetClustersSocialIdsForFacebookIds", new Input
                                                                                 {
                                                                                     AppId = BuildSettings.ApplicationId,
                                                                                     FacebookIds = fbUsers.ToArray()
                                                                                 });
            }

            protected override void OnOk()
            {
            }
        }

        private readonly List<long> _fbUsers;
        /// <summary>
        /// Filled by Execute and read by OnOk, so it holds every Facebook id from the reply,
        /// including those that have no account on the current cluster.
        /// </summary>
        private readonly List<NoteInfo> _infos;

        public GetFacebookUsersCmd(List<long> fbUsers)
            : base("GetClustersSocialIdsForFacebookIds")
        {
            _fbUsers = fbUsers;
            _infos = new List<NoteInfo>();
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            var realCmd = new RealGetFacebookUsersCmd(_fbUsers);
            realCmd.SwitchNotifierToSyncMode().
                IfOk(cmd =>
                     {
                         var getSocialIdCmd = (RealGetFacebookUsersCmd)cmd;
                         var output = getSocialIdCmd.Response.Dto;
                         // An empty or missing reply still completes successfully, with an empty
                         // list passed to Notes.Update.
                         if (output == null || output.FacebookIdToSocialId == null)
                         {
                             OnOk();
                             return;
                         }
                         foreach (var pair in output.FacebookIdToSocialId)
                         {
                             var id = pair.Key;
                             var ids = pair.Value;
                             _infos.Add(new NoteInfo(id, ids));
                         }

                         var currentClusterId = AppModel.Auth.GetCurrentClusterId();
                         // The first account on the current cluster is taken for each Facebook id.
                         // For example, with accounts [(11, cluster 1), (22, cluster 2)] and
                         // current cluster 2, social id 22 is passed to
                         // AuthManager.CreateSocialId. With no current cluster, the predicate
                         // never matches and no ids are produced.
                         var newIds =(from info in _infos where info.Users != null select info.Users.Find(c=> c.Cluster==currentClusterId.GetValueOrDefault() && currentClusterId!=null)
                         into user where user != null select AuthManager.CreateSocialId(user.SocialId)).ToArray();
                         
                         // When LoadNotes has started a request, BaseGetUsersCmd calls OnOk or
                         // OnError later; otherwise the command finishes here.
                         if (LoadNotes(newIds))
                         {
                             return;
                         }
                         OnOk();
                     }).
                IfError(c =>
                        {
                            OnError(c.Response.FaultDto);
                        }).
                Execute();
        }

        protected override void OnOk()
        {
            // Notes are updated from the Facebook-to-account mapping before callers are notified
            // of success.
            AppModel.Social.Facebook.Notes.Update(_infos);
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        protected override void OnError(FaultDto dto)
        {
            // Kept on the command so that error handlers can read the fault after OnError.
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }
    }
}
