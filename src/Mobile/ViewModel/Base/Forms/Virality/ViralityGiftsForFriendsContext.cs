/*
 * Lists Facebook friends who can be sent a free gift and sends gifts to the selected ones. Each
 * refresh rebuilds the rows from the friends list, appends a dummy row, and updates HasItems and
 * the selection flags. A friend is skipped when it has no social id or was already sent a gift
 * today. Sending keeps only selected rows that have a Facebook id string and a social id on the
 * current cluster, then runs the Facebook gift request. The recipients it returns are mapped back
 * to social ids and passed with the request id to SendFreeGiftsCmd, whose success raises a send
 * notification.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Stats.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
 
namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
    public class ViralityGiftsForFriendsContext : ViralityGiftsBase
    {
        public readonly StringProperty Info = new StringProperty();
        /// <summary>
        /// A single dummy state, created once and yielded as the last row on every refresh.
        /// </summary>
        readonly FreeFBGiftItem.State _dummy = new FreeFBGiftItem.State(true);

        public ViralityGiftsForFriendsContext()
        {
        }

        protected override void OnRefreshed(UserReadGuard user)
        {
            Info.SetLocalizedValue("forms-viralityForm-fbGiftsInfo");
            // Unsubscribe, Set and Subscribe must run in this order so that handlers follow the
            // rows that are actually in the list.
            UnsubscribeFromItems();
            Items.Set(GetItems(user));
            SubscribeToItems();
            // The dummy row is always present, so more than one row means at least one friend.
            // With two friends Count is 3; with none it is 1.
            HasItems.Set(Items.Count > 1);
            CheckSelection();
        }

        IEnumerable<FreeFBGiftItem.State> GetItems(UserReadGuard user)
        {
            // Friends who play on the current server (they have a social id there) and were not
            // sent a gift today; the same test ViralityContext uses to open the gifts tab.
            var friends = AppModel.Social.Facebook.Friends;
            if (friends != null)
            {
                // When FreeGifts is null, sentToday stays null and no friend is filtered out for
                // having been sent a gift today.
                var sentToday = user.Stats.FreeGifts == null ? null : user.Stats.FreeGifts.SentToSocialIdsToday;
                foreach (var note in friends)
                {
                    var socialId = note.SocialId;
                    if (string.IsNullOrEmpty(socialId))
                        continue;
                    if (sentToday != null && sentToday.Contains(socialId))
                        continue;

                    var userNote = AppModel.UserNotes.GetBySocialId(socialId);
                    yield return new FreeFBGiftItem.State(false, new ViralityGiftNoteInformation(note, userNote));
                }
            }

            // The dummy is yielded even when the friends list is null.
            yield return _dummy;
        }

        void ExecuteSend()
        {
            // Dummy rows, rows without a Facebook id string and friends with no social id on the
            // current cluster all drop out here.
            var friendsIds = Items.List.Where(f => f.Selected && f.FacebookIdStr != null && IsFromCurrentCluster(f))
                .Select(f => f.FacebookIdStr)
                .ToArray();
            new SendFacebookResourcesGiftCmd(friendsIds)
                .IfOk(result =>
                {
                    // A missing or cancelled result ends the flow before any social ids are
                    // collected.
                    if (result.ResultDto == null || result.ResultDto.IsCancelled)
                        return;

                    var socialIds = new List<string>();
                    foreach (var recipient in result.ResultDto.Recipients)
                    {
                        // Recipients are looked up in the note cache. A recipient with no note, or
                        // with an empty social id, is left out.
                        var note = AppModel.Social.Facebook.Notes[recipient];
                        if (note != null && !string.IsNullOrEmpty(note.SocialId))
                            socialIds.Add(note.SocialId);
                    }

                    // SendFreeGiftsCmd runs only when at least one recipient was mapped. The
                    // request id is formatted with the invariant culture.
                    if (socialIds.Count > 0)
                        new SendFreeGiftsCmd(socialIds, false, result.ResultDto.RequestId.ToString(CultureInfo.InvariantCulture))
                            .IfOk(cmd =>
                            {
                                using (var user = AppModel.EditUserOrUseCurrent())
                                    user.Notifications.FreeGiftSend();
                            })
                            .Execute();
                })
                .Execute();
        }

        /// <summary>
        /// Returns false when there is no current cluster id, when no note is found in the cache or
        /// the friends list, or when the note has no SocialIds. Otherwise it returns whether
        /// SocialIds has an entry for the cluster.
        /// </summary>
        bool IsFromCurrentCluster(FreeFBGiftItem item)
        {
            // The friend rows come from the friends list, whose notes need not be in the note cache.
            var note = AppModel.Social.Facebook.Notes[item.FacebookId];
            if ((note == null || note.SocialIds == null) && AppModel.Social.Facebook.Friends != null)
                note = AppModel.Social.Facebook.Friends.FirstOrDefault(f => f.Id == item.FacebookId);
            var clusterId = AppModel.Auth.GetCurrentClusterId();
            if (clusterId == null || note == null || note.SocialIds == null)
                return false;
            return note.SocialIds.ContainsKey(clusterId.Value);
        }

        /// <summary>
        /// Public entry point for sending; it runs ExecuteSend.
        /// </summary>
        public void SendGifts()
        {
            ExecuteSend();
        }
    }
}
