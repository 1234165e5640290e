/*
 * When an additional worker expires, removes this event's Time from the stored expiry times and
 * has the workers recompute their state.
 */
using System;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventAdditionalWorkerExpired : NEvent
    {
        public NEventAdditionalWorkerExpired(DateTime time)
            : base(time)
        {
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            user.ConstructionData.AdditionalWorkersExpireDateTimes.Remove(Time);
            user.Workers.Update();
        }
    }
}
