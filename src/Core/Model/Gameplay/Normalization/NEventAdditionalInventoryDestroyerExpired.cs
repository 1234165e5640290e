/*
 * When an additional inventory destroyer expires, removes this event's Time from the stored expiry
 * times and has the destroyers recompute their state.
 */
using System;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventAdditionalInventoryDestroyerExpired : NEvent
    {
        public NEventAdditionalInventoryDestroyerExpired(DateTime time)
            : base(time)
        {
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            user.ConstructionData.AdditionalInvenoryDestroyerExpireDateTimes.Remove(Time);
            user.InventoryDestroyers.Update();
        }
    }
}
