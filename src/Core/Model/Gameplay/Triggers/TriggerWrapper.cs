/*
 * Gives read access to the user's trigger promotions. The writable wrapper also keeps their pack
 * data current and moves promotions from NotRead to IsRead. Every method returns early when the
 * promotion list is missing or empty, and OnChanged is raised from UserTriggerData.Update or after
 * a pack fetch succeeds.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Triggers.Commands;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Triggers
{
    public abstract class TriggerWrapperReadOnly
    {
        protected UserGameData GameData;

        public UserEvent OnChanged = new UserEvent("TriggerWrapper.OnChanged");

        protected TriggerWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserTriggerData TriggerData
        {
            get { return GameData.TriggerData; }
        }

        protected bool HasTriggerData
        {
            get { return TriggerData != null && TriggerData.TriggerPromotions != null && TriggerData.TriggerPromotions.Count != 0; }
        }

        public UserTriggerPromotion GetActivePromotion()
        {
            if (!HasTriggerData)
            {
                return null;
            }

            DateTime now = AppModel.ServerTime.UtcNow;
            // Returns the first match in list order, not the one expiring soonest. This relies on
            // the enum values below Closed being the states still on offer.
            return TriggerData.TriggerPromotions.FirstOrDefault(tp => tp.ValidTillClient > now && (int)tp.State < (int)TriggerPromotionStateId.Closed);
        }
    }

    public class TriggerWrapper : TriggerWrapperReadOnly
    {
        /// <summary>
        /// Starts at MinValue, so the first refresh is never held back by the five-second limit.
        /// </summary>
        private DateTime _lastRequestTime = DateTime.MinValue;

        private readonly TimeSpan _requestTimeout = TimeSpan.FromSeconds(5);

        public TriggerWrapper(User user) : base(user)
        {
        }

        public bool RefreshTriggerPacks()
        {
            if (!HasTriggerData)
            {
                return false;
            }

            DateTime now = AppModel.ServerTime.UtcNow;

            // Takes the pack ids of promotions that are still below Closed and not yet expired on
            // the client. Unlike GetActivePromotion, a promotion ending exactly now still counts
            // here.
            var unknownPackIds = TriggerData.TriggerPromotions.Where(tp => tp.ValidTillClient >= now && (int)tp.State < (int)TriggerPromotionStateId.Closed)
                                            .Select(tp => tp.TriggerPackId)
                                            .ToList();

            var knownPackIds = AppModel.Triggers.GetKnownPackIds();
            var packIds = unknownPackIds.Except(knownPackIds).ToList();
            // A request goes out only when some of these packs are not cached and five seconds
            // have passed; a request at T blocks the next one until T plus 5 seconds.
            if (packIds.Count == 0 || _lastRequestTime.Add(_requestTimeout) > now)
            {
                return false;
            }

            // Success raises OnChanged, and returning true tells UserTriggerData.Update not to
            // raise it itself.
            var cmd = new GetTriggerPacksCmd().IfOk(OnChanged.Enqueue);
            _lastRequestTime = now;
            cmd.Execute();

            return true;
        }

        public void MarkPromotionAsRead(long promotionId)
        {
            if (!HasTriggerData)
            {
                return;
            }

            var t = TriggerData.TriggerPromotions.FirstOrDefault(tp => tp.PromotionId == promotionId);
            // Only NotRead moves to IsRead; a missing id or any other state is left as it is.
            if (t == null || t.State != TriggerPromotionStateId.NotRead)
            {
                return;
            }

            t.State = TriggerPromotionStateId.IsRead;
        }
    }
}
