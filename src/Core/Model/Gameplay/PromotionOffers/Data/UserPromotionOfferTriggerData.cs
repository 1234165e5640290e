/*
 * Records which trigger event type goes with a promotion offer; Update copies that single value
 * from another instance, and CalcHash is just its enum hash.
 */
namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    using Assets.Core.Model.Gameplay.Triggers.Data;
    using Json;
    using System.Runtime.CompilerServices;

    public class UserPromotionOfferTriggerData : IUpdatable<UserPromotionOfferTriggerData>
    {
        [JsonAttribute("t")]
        public TriggerEventType TriggerEventType;

        public void Update(UserEditGuard user, UserPromotionOfferTriggerData other)
        {
            this.TriggerEventType = other.TriggerEventType;
        }

        public int CalcHash()
        {
            return this.TriggerEventType.GetHashCode();
        }
    }
}
