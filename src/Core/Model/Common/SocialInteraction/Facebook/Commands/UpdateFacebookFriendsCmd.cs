using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Assets.Core.Model.Gameplay.Stats;
using Assets.Core.Model.Gameplay.Stats.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Refreshes the friends list, then fans out subcommands: resolving missing social ids, sending
    /// friends, business ids, invites, gifts and closing requests. Each subcommand bumps a counter
    /// on start and lowers it on finish.
    /// </summary>
    public class UpdateFacebookFriendsCmd : WrapperCmd<string>
    {
        /// <summary>
        /// Count of started but unfinished subcommands. Every OnCommandStart must pair with one
        /// OnCommandFinished.
        /// </summary>
        private int _expectedCommands = 0;

        public UpdateFacebookFriendsCmd()
            : base("UpdateFacebookFriendsCmd")
        {
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();

            var cmd = new RequestFacebookFriendsCmd();
            cmd.IfOk(OnFriendsRequestDone)
               .IfError(() =>
                        {
                            Notifier.OnError();
                            Notifier.OnFinished();
                        })
               .Execute();
        }

        private void OnFriendsRequestDone()
        {
            if (!AppViewModel.Facebook.IsConnected)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            OnCommandStart();

            // Friends are sent only after notes lacking a social id have been resolved. When none
            // lack one, they are sent at once.
            var knownUserIdsWithoutSocialId = AppModel.Social.Facebook.Notes.Get(note => string.IsNullOrEmpty(note.SocialId))
                                                      .Select(note => note.Id)
                                                      .ToList();
            if (knownUserIdsWithoutSocialId.Count > 0)
            {
                GetFacebookUsers(knownUserIdsWithoutSocialId);
            }
            else
            {
                ProcessAndSendFacebookFriends();
            }

            // Runs alongside the friends path, not after it.
            RequestFacebookBusinessIds();
        }

        private void GetFacebookUsers(List<long> fbUsersWithoutSocialId)
        {
            var getUsersCmd = new GetFacebookUsersCmd(fbUsersWithoutSocialId);
            getUsersCmd
                .IfStarting(OnCommandStart)
                .IfFinished(OnCommandFinished)
                .IfOk(cmd => ProcessAndSendFacebookFriends())
                .Execute();
        }

        private void ProcessAndSendFacebookFriends()
        {
            ProcessRequests();

            var sendCmd = new SendFacebookFriendsCmd();
            sendCmd
                .IfStarting(OnCommandStart)
                .IfFinished(OnCommandFinished)
                .Execute();
        }

        private void RequestFacebookBusinessIds()
        {
            var businessIdsRequestCmd = new RequestFacebookBusinessIdsCmd();
            businessIdsRequestCmd
                .IfStarting(OnCommandStart)
                .IfFinished(OnCommandFinished)
                .Execute();
        }

        private void ProcessRequests()
        {
            // Invites and gifts are skipped when the app is inactive or no requests were loaded.
            // Friends are still sent.
            if (!AppModel.IsActive)
            {
                return;
            }

            if (AppModel.Social.Facebook.AccountInfo == null)
            {
                return;
            }

            if (AppModel.Social.Facebook.AccountInfo.Requests == null)
            {
                return;
            }

            ProcessInvites();
            ProcessGifts();
        }

        private void ProcessInvites()
        {
            var invites = AppModel.Social.Facebook.AccountInfo.Requests.GetByContainsData(new[]
                                                                                           {
                                                                                               AppModel.Social.Facebook.RequestTypesData[(int) FacebookManager.RequestType.SendInvite],
                                                                                               AppModel.Social.Facebook.RequestTypesData[(int) FacebookManager.RequestType.SendInvite] + "_"
                                                                                           });
            bool isInviterUnset;
            using (var user = AppModel.ReadUser())
            {
                isInviterUnset = string.IsNullOrEmpty(user.RawGameData.CommonData.InviterSocialId);
            }

            // Only a user with no inviter yet adopts one: the newest invite whose cluster id
            // matches this server or cannot be parsed.
            if (isInviterUnset)
            {
                FacebookRequest invite = null;
                foreach (var request in invites)
                {
                    int clusterId;
                    var hasClusterId = TryGetInviteClusterId(request, out clusterId);
                    if (hasClusterId && clusterId != AppModel.Settings.GameServer.Cluster.Id)
                    {
                        continue;
                    }
                    if (invite == null)
                    {
                        invite = request;
                    }
                    else if (request.CreationTime > invite.CreationTime)
                    {
                        invite = request;
                    }
                }
                if (invite != null && invite.From != null)
                {
                    // The chosen invite is kept out of the list below, so it is closed only after
                    // SetFacebookInviterCmd succeeds. If that fails, the invite stays open.
                    invites.Remove(invite);
                    new SetFacebookInviterCmd(invite.From.Id.ToString(CultureInfo.InvariantCulture))
                        .IfStarting(OnCommandStart)
                        .IfOk(cmd => CloseFacebookRequests(invite))
                        .IfFinished(OnCommandFinished)
                        .Execute();
                }
            }

            // Runs whether or not an inviter was chosen, without waiting for
            // SetFacebookInviterCmd.
            ProcessInvitesList(invites);
        }

        private void CloseFacebookRequests(FacebookRequest invite)
        {
            var closeRequestsCmd = new CloseFacebookRequestsCmd(new[] {invite.Id});
            closeRequestsCmd
                .IfStarting(OnCommandStart)
                .IfFinished(OnCommandFinished)
                .Execute();
        }

        private void ProcessGifts()
        {
            var giftRequests = AppModel.Social.Facebook.AccountInfo.Requests.GetByContainsData(new[] {AppModel.Social.Facebook.RequestTypesData[(int) FacebookManager.RequestType.SendResourcesGift]});
            if (giftRequests.Count == 0)
            {
                return;
            }

            // A gift counts only if it has a sender and data, and its three-part data names this
            // server's cluster.
            var gifts = giftRequests.Where(request =>
                                                 {
                                                     if (request.From == null || request.Data == null)
                                                     {
                                                         return false;
                                                     }

                                                     int clusterId;
                                                     if (TryGetGiftsClusterId(request, out clusterId))
                                                     {
                                                         // Cluster 0 is treated as cluster 1, so "g_42_0" is
                                                         // accepted on cluster 1.
                                                         if (clusterId == 0)
                                                         {
                                                             clusterId = 1;
                                                         }
                                                         return clusterId == AppModel.Settings.GameServer.Cluster.Id;
                                                     }
                                                     return false;
                                                 })
                                    .Select(r =>
                                            {
                                                var fbUser = AppModel.Social.Facebook.Notes[r.From.Id];
                                                if (fbUser == null)
                                                {
                                                    return null;
                                                }
                                                return new ClientGiftRequest
                                                       {
                                                           RequestId = r.Id,
                                                           CreatedTime = r.CreationTimeStr,
                                                           From = fbUser.Id.ToString(CultureInfo.InvariantCulture),
                                                           FromSocialId = fbUser.SocialId
                                                       };
                                            })
                                    .Where(gift => gift != null)
                                    .ToList();
            // No command is issued when no gift matched.
            if (gifts.Count > 0)
            {
                var initGiftsCmd = new InitializeGiftsCmd(gifts);
                initGiftsCmd
                    .IfStarting(OnCommandStart)
                    .IfFinished(OnCommandFinished)
                    .Execute();
            }
        }

        /// <summary>
        /// Closes invites without a cluster id and invites for clusters the user already has an
        /// account on. Of the rest, it keeps the newest per cluster as the invites list and closes
        /// the older ones.
        /// </summary>
        private void ProcessInvitesList(List<FacebookRequest> invites)
        {
            var userExistClusterIds = AppModel.Auth.GetUserClusterIds();
            var requestIdsForClose = new HashSet<string>(invites.Where(request =>
                                                                       {
                                                                           int clusterId;
                                                                           var hasClusterId = TryGetInviteClusterId(request, out clusterId);
                                                                           return !hasClusterId || userExistClusterIds.Contains(clusterId);
                                                                       })
                                                                .Select(request => request.Id));
            var filteredInvitesDictionary = new Dictionary<int, FacebookRequest>();
            foreach (var request in invites)
            {
                if (requestIdsForClose.Contains(request.Id))
                {
                    continue;
                }
                int clusterId;
                if (!TryGetInviteClusterId(request, out clusterId))
                {
                    requestIdsForClose.Add(request.Id);
                    continue;
                }
                FacebookRequest otherRequest;
                if (!filteredInvitesDictionary.TryGetValue(clusterId, out otherRequest))
                {
                    filteredInvitesDictionary.Add(clusterId, request);
                    continue;
                }
                // On equal times the earlier-seen request wins. For example, invites for cluster 5
                // created at 10 and 20: the one at 20 is kept and the one at 10 closed, in either
                // order.
                if (otherRequest.CreationTime >= request.CreationTime)
                {
                    requestIdsForClose.Add(request.Id);
                    continue;
                }
                filteredInvitesDictionary[clusterId] = request;
                requestIdsForClose.Add(otherRequest.Id);
            }

            AppModel.Social.Facebook.SetInvitesList(filteredInvitesDictionary);
            new CloseFacebookRequestsCmd(requestIdsForClose.ToArray())
                .IfStarting(OnCommandStart)
                .IfFinished(OnCommandFinished)
                .Execute();
        }

        private void OnCommandStart()
        {
            // Interlocked keeps the count right even if callbacks arrive on different threads.
            Interlocked.Increment(ref _expectedCommands);
        }

        private void OnCommandFinished()
        {
            if (Interlocked.Decrement(ref _expectedCommands) > 0)
            {
                return;
            }
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        /// <summary>
        /// Invite data must split on '_' into exactly four parts, with the cluster id second. For
        /// example, "a_3_b_c" gives 3. On failure clusterId is 0.
        /// </summary>
        private static bool TryGetInviteClusterId(FacebookRequest request, out int clusterId)
        {
            clusterId = 0;
            var parts = request.Data.Split('_');
            if (parts.Length != 4)
            {
                return false;
            }
            var lastPart = parts[1];
            return int.TryParse(lastPart, out clusterId);
        }

        /// <summary>
        /// Gift data must split into exactly three parts, with the cluster id third, matching
        /// SendRequest's format. For example, "g_42_2" gives 2. An '_' inside the base data or the
        /// social id adds parts, and the gift is rejected.
        /// </summary>
        private static bool TryGetGiftsClusterId(FacebookRequest request, out int clusterId)
        {
            clusterId = 0;
            var parts = request.Data.Split('_');
            if (parts.Length != 3)
            {
                return false;
            }
            var lastPart = parts[2];
            return int.TryParse(lastPart, out clusterId);
        }
    }
}
