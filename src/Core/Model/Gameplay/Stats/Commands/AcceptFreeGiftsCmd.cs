/*
 * Accepts pending free gifts by Facebook request id, credits their resources to the user and caps
 * accepts at ten per day. The constructor adds the current Facebook access token to the input, and
 * Validate rejects the call when the daily cap is reached, the token is missing or the id list is
 * empty. PreEdit applies each matching gift locally and records it in _acceptedGifts, which Undo
 * walks to reverse those changes. Edit and EditOnFullUserRefresh take the server's Output, close
 * the requests it names on Facebook and, once the cap is reached, schedule a gift notification for
 * the next midnight.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Stats.Commands
{
    public class AcceptFreeGiftsCmd : UserEditCmd<AcceptFreeGiftsCmd.Input, AcceptFreeGiftsCmd.Output>
    {
        /// <summary>
        /// The daily cap used by Validate, by the truncation in PreEdit and by the per-gift check,
        /// so changing it changes all three.
        /// </summary>
        private const int MaxAcceptsPerDay = 10;

        /// <summary>
        /// Gifts applied by the latest PreEdit; Undo subtracts exactly what is listed here.
        /// </summary>
        private List<FreeGift> _acceptedGifts;

        public AcceptFreeGiftsCmd(List<string> requestIds)
        {
            var input = new Input { RequestIds = requestIds };
            var facebookCredentials = AppModel.Social.Facebook.CreateCredentials();

            // Without credentials the token stays null and Validate rejects the command.
            if (facebookCredentials != null)
            {
                input.UserAccessToken = facebookCredentials.AccessToken;
            }

            Init("AcceptFreeGifts", input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (user.Stats.FreeGifts.AcceptedToday >= MaxAcceptsPerDay) 
            {
                throw new ClientLogicException("Max limit of accepted gifts reached!");
            }

            if (string.IsNullOrEmpty(input.UserAccessToken))
            {
                throw new ClientLogicException("Client hasn't passed user access token.");
            }

            if (!input.RequestIds.Any())
            {
                throw new ClientLogicException("No requestId specified.");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // Ids beyond the cap can never be accepted today, so only the first ten are kept; 15
            // ids become ids 0 to 9.
            if (input.RequestIds.Count > MaxAcceptsPerDay)
            {
                input.RequestIds = input.RequestIds.GetRange(0, MaxAcceptsPerDay);
            }

            _acceptedGifts = new List<FreeGift>();
            // Ids without an underscore are dropped here, so the loop can see fewer entries than
            // RequestIds holds.
            var facebookRequests = GetFacebookRequests(input.RequestIds);

            foreach (var request in facebookRequests)
            {
                // Recomputed on each pass because AcceptedToday grows inside the loop; with 7
                // already accepted, at most 3 more gifts go through.
                var acceptsLeft = MaxAcceptsPerDay - user.Stats.FreeGifts.AcceptedToday;

                if (acceptsLeft <= 0) 
                {
                    break;
                }

                // Stored gifts are matched by prefix against the Facebook part of the request id,
                // and a request with no match is skipped silently.
                var index = user.Stats.FreeGifts.Gifts.FindIndex(g => g.SocialRequestId.StartsWith(request));
                if (index == -1)
                {
                    continue;
                }

                var gift = user.Stats.FreeGifts.Gifts[index];
                // A bonus gift whose creation date no longer qualifies loses its bonus flag and
                // gets recalculated resources before anything is credited.
                if (gift.Bonus && !user.Stats.IsBonusGiftRequest(gift.DateCreated))
                {
                    gift.Bonus = false;
                    gift.Resources = user.Stats.RecalculateExpiredGift(gift);
                }

                // Check income limit
                if (AppModel.Settings.Features.Unit.DailyIncomingLimitEnabled)
                {
                    if (user.Units.IsDailyLimitExceeded(gift.Resources))
                    {
                        // The excess over the daily income limit is subtracted and the result is
                        // floored at zero, so a gift can be credited only in part.
                        var resourcesReturn = user.Units.GetResoucesAmountToReturn(gift.Resources);
                        gift.Resources.Substract(resourcesReturn);
                        gift.Resources.ThresholdMin(new Resources());

                        // If nothing is left after trimming, the whole command fails rather than
                        // spending a daily accept on an empty gift.
                        if (Math.Abs(gift.Resources.GetAny()) <= double.Epsilon)
                        {
                            throw new ClientLogicException("Max limit of accepted gifts reached!");
                        }
                    }

                    // The counter grows by the trimmed amount, which is also the amount Undo later
                    // decreases.
                    user.Units.IncIncomingResourcesCounter(gift.Resources);
                }

                user.Resources.Add(gift.Resources);

                user.Stats.FreeGifts.AcceptedToday++;
                // Removing by index is valid because the index was found on this same list in this
                // iteration.
                user.Stats.FreeGifts.Gifts.RemoveAt(index);

                _acceptedGifts.Add(gift);
            }

            // Raised once after the loop, even when no gift matched.
            user.Stats.OnFreeGiftsChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // The server's account replaces the locally predicted resource totals.
            user.Resources.UpdateAccount(output.Account);

            RemoveFacebookRequests(output);

            // Reaching the cap schedules a reminder for when accepting becomes possible again.
            if (user.Stats.FreeGifts.AcceptedToday >= MaxAcceptsPerDay)
            {
                ScheduleGiftsLocal();
            }
        }

        private void ScheduleGiftsLocal()
        {
            // Builds midnight of the day after the server's current UTC date and rolls over month
            // and year: 30 April gives 1 May, and 31 December gives 1 January of the next year.
            var serverTimeNow = AppModel.ServerTime.UtcNow;
            var month = serverTimeNow.Month; 
            var year = serverTimeNow.Year;
            var day = serverTimeNow.Day;
            
            var maxDaysInMonth = DateTime.DaysInMonth(serverTimeNow.Year, serverTimeNow.Month);
            
            if (serverTimeNow.Day == maxDaysInMonth)
            {
                day = 1;
                if (month == 12)
                {
                    month = 1;
                    year++;
                }
                else
                {
                    month++;
                }
            }
            else 
            {
                day++;
            }

            var localTimeToSchedule = new DateTime(year, month, day, 0, 0, 0);
            AppModel.LocalNotifications.ScheduleGifts(localTimeToSchedule);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Output output)
        {
            RemoveFacebookRequests(output);

            if (user.Stats.FreeGifts.AcceptedToday >= MaxAcceptsPerDay)
            {
                ScheduleGiftsLocal();
            }
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Reverses each gift credited by PreEdit: restores the accept counter, resources and
            // incoming counter, and puts the gift back in the list.
            foreach (var gift in _acceptedGifts)
            {
                user.Stats.FreeGifts.AcceptedToday--;
                user.Resources.Substract(gift.Resources);
                user.Units.DecIncomingResourcesCounter(gift.Resources);
                user.Stats.FreeGifts.Gifts.Add(gift);
            }
            
            user.Stats.OnFreeGiftsChanged.Enqueue();
            // deletion from FB wouldn't be undone
            return false;
        }

        private void RemoveFacebookRequests(Output output)
        {
            // Nothing is closed when the server sent no output or did not ask the client to remove
            // the requests.
            if (output == null || !output.RemoveOnClient)
            {
                return;
            }

            new CloseFacebookRequestsCmd(output.RemovedRequestIds).Execute();
        }

        /// <summary>
        /// Keeps the part before the first underscore of each id, so "123_456" gives "123". Ids
        /// with no underscore are left out, and a null input gives an empty list.
        /// </summary>
        private static IEnumerable<string> GetFacebookRequests(IEnumerable<string> fullRequestIds)
        {
            var list = new List<string>();
            if (fullRequestIds == null)
            {
                return list;
            }

            foreach (var fullRequestId in fullRequestIds)
            {
                if (fullRequestId.IndexOf("_", StringComparison.Ordinal) > -1)
                {
                    var facebookRequest = fullRequestId.Split('_')[0];
                    list.Add(facebookRequest);
                }
            }

            return list;
        }

        /// <summary>
        /// Request payload; PreEdit may shorten RequestIds in place.
        /// </summary>
        public class Input
        {
            [JsonAttribute("i")]
            public List<string> RequestIds; 

            [JsonAttribute("t")]
            public string UserAccessToken;
        }

        /// <summary>
        /// Server reply: the request ids to close on Facebook, the user's account, and whether the
        /// client should close those requests itself.
        /// </summary>
        public class Output
        {
            [JsonAttribute("r")]
            public string[] RemovedRequestIds;

            [JsonAttribute("a")]
            public UserAccount Account;

            [JsonAttribute("m")]
            public bool RemoveOnClient;
        }
    }
}
