/*
 * Holds one trigger promotion from the server and derives a client end time and an active flag
 * from it. The client end time is ValidTill moved back by the AggressivePacks
 * AdditionalPaymentMinutes setting, so with a positive setting a promotion ends on the client
 * before the server's time.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Triggers.Data
{
    public class UserTriggerPromotion : IUpdatable<UserTriggerPromotion>
    {
        [JsonAttribute("i")]
        public long PromotionId;

        [JsonAttribute("t")]
        public int TriggerPackId;

        [JsonAttribute("y")]
        public TriggerEventType TriggerEventType;

        [JsonAttribute("g")]
        public DateTime GivenTime;

        [JsonAttribute("v")]
        public DateTime ValidTill;

        [JsonAttribute("p")]
        public UserPrize CustomPrize;

        [JsonAttribute("s")]
        public TriggerPromotionStateId State;

        /// <summary>
        /// Caches ValidTillClient. It is filled on the first read and recomputed in Update, so a
        /// change to the setting is picked up only at one of those points.
        /// </summary>
        [JsonSkip]
        private DateTime? _validTillClient;

        [JsonSkipAttribute]
        public DateTime ValidTillClient
        {
            // For example, a ValidTill of T and a setting of 10 give T minus 10 minutes.
            get { return _validTillClient ?? (_validTillClient = (ValidTill - TimeSpan.FromMinutes(AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes))).Value; }
        }

        [JsonSkipAttribute]
        public bool IsActive
        {
            get
            {
                // Only NotRead and IsRead count as live; any other state makes the promotion
                // inactive however much time is left.
                return (State == TriggerPromotionStateId.NotRead || State == TriggerPromotionStateId.IsRead) &&
                       ValidTillClient > AppModel.ServerTime.UtcNow;
            }
        }

        public void Update(UserEditGuard user, UserTriggerPromotion other)
        {
            // Every server field is copied, including PromotionId, which the list merge has
            // already matched on.
            PromotionId = other.PromotionId;
            TriggerPackId = other.TriggerPackId;
            TriggerEventType = other.TriggerEventType;
            GivenTime = other.GivenTime;
            CustomPrize = other.CustomPrize;
            State = other.State;
            ValidTill = other.ValidTill;
            int showAwayMinutes = AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes;
            _validTillClient = ValidTill - TimeSpan.FromMinutes(showAwayMinutes);
        }

        public int CalcHash()
        {
            int hash = PromotionId.GetHashCode();
            hash = hash * 397 ^ TriggerPackId.GetHashCode();
            hash = hash * 397 ^ TriggerEventType.GetHashCode();
            hash = hash * 397 ^ GivenTime.GetHashCode();
            hash = hash * 397 ^ ValidTill.GetHashCode();
            hash = hash * 397 ^ State.GetHashCode();
            hash = hash * 397 ^ (CustomPrize == null ? 0 : CustomPrize.GetHashCode());
            return hash;
        }
    }
}
