/*
 * Holds the user's promotion offers and the counter for the next offer id. Update merges the
 * incoming list by matching OfferId and records through two callbacks whether any entry changed;
 * CalcHash combines the counter with a hash over every offer.
 */
namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    using Json;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class UserPromotionOfferData : IUpdatable<UserPromotionOfferData>
    {
        [JsonAttribute("e")]
        public List<UserPromotionOffer> PromotionOffers;
        [JsonAttribute("n")]
        public long NextOfferId = 1L;

        public void Update(UserEditGuard user, UserPromotionOfferData other)
        {
            bool changed = false;
            this.NextOfferId = other.NextOfferId;
            UpdatableUtils.UpdateAll<UserPromotionOffer>(user, ref this.PromotionOffers, other.PromotionOffers, delegate (UserPromotionOffer t, UserPromotionOffer o) {
                return t.OfferId == o.OfferId;
            }, delegate (UserEditGuard u, UserPromotionOffer o) {
                changed = true;
            }, delegate (UserEditGuard u, UserPromotionOffer o) {
                changed = true;
            });
            // Nothing is signalled unless an entry changed; OnChanged is queued here only when
            // RefreshPromotions returns false, so a true result skips the queue at this point.
            if (changed && !user.Promotions.RefreshPromotions())
            {
                user.Promotions.OnChanged.Enqueue();
            }
        }

        public int CalcHash()
        {
            int num2 = this.NextOfferId.GetHashCode();
            return ((num2 * 0x18d) ^ ((this.PromotionOffers == null) ? 0 : UpdatableUtils.CalcHash<UserPromotionOffer>(this.PromotionOffers, i => i.CalcHash())));
        }
    }
}
