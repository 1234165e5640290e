/*
 * When an additional researcher expires, removes this event's Time from the stored expiry times
 * and has the researchers recompute their state.
 */
using System;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventAdditionalResearcherExpired : NEvent
    {
        public NEventAdditionalResearcherExpired(DateTime time)
            : base(time)
        {
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            user.ConstructionData.AdditionalResearchersExpireDateTimes.Remove(Time);
            user.Researchers.Update();
        }
    }
}
