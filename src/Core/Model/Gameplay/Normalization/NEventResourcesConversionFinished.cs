/*
 * Completes a resources conversion job when its time comes and notifies listeners that the job
 * changed.
 */
using System;
using Assets.Core.Model.Gameplay.ResourcesConversion.Data;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventResourcesConversionFinished : NEvent
    {
        private readonly ResourcesConversionJob _job;

        public NEventResourcesConversionFinished(ResourcesConversionJob job, DateTime time) : base(time)
        {
            _job = job;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            user.ResourcesConversion.FinishJob(_job, false);
            user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
        }
    }
}
