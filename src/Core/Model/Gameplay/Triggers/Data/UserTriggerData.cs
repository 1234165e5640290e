/*
 * Holds the user's trigger promotions and next promotion id, and merges server updates into them
 * in place through IUpdatable. When UpdateAll reports a change through either callback, it starts
 * a pack refresh or raises the trigger OnChanged event.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Triggers.Data
{
    public class UserTriggerData : IUpdatable<UserTriggerData>
    {
        [JsonAttribute("n")]
        public long NextPromotionId = 1;

        [JsonAttribute("e")]
        public List<UserTriggerPromotion> TriggerPromotions;

        public void Update(UserEditGuard user, UserTriggerData other)
        {
            bool changed = false;

            NextPromotionId = other.NextPromotionId;

            UpdatableUtils.UpdateAll(user, ref TriggerPromotions, other.TriggerPromotions, (t, o) => t.PromotionId == o.PromotionId,
                (u, i) =>
                {
                    changed = true;
                },
                (u, i) => { changed = true; });

            // RefreshTriggerPacks returns true only when it sends a pack request, and that request
            // raises OnChanged itself on success. The event is queued here only when no request
            // went out.
            if (changed && !user.Triggers.RefreshTriggerPacks())
            {
                user.Triggers.OnChanged.Enqueue();
            }
        }

        public int CalcHash()
        {
            int hash = NextPromotionId.GetHashCode();
            hash = hash * 397 ^ (TriggerPromotions == null ? 0 : TriggerPromotions.GetHashCode());
            return hash;
        }
    }
}
