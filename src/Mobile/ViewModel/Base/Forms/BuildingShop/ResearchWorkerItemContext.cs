/*
 * Research-worker slot: reads researchers by index, names each by position or as an extra
 * researcher, and reports the remaining research time.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.BuildingShop
{
    using Core.Model.Common.Localization;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Users;

    public class ResearchWorkerItemContext : BaseWorkerItemContext
    {
        protected override string GetTime(UserReadGuard user)
        {
            // This bound returns an empty time for the -1 black-market slot and for indexes past
            // the maximum count.
            if (this.WorkerIndex < 0 || this.WorkerIndex >= this.GetWorkersCount(user))
            {
                return string.Empty;
            }
            var worker = user.Researchers.Workers[this.WorkerIndex];
            return GetProgressTime(user, worker);
        }

        protected override void SetWorkerName()
        {
            this.WorkerName.Set(
                !this.IsAdditionalWorker.Read() ? 
                Localizer.Instance.Localize("forms-buildingShop-workers_researcherName", this.WorkerIndex + 1) :
                Localizer.Instance.Localize("forms-buildingShop-workers_extraResearcherName"));
        }

        protected override WorkerInfo GetWorkerWithOffset(UserReadGuard user, int offset = 0)
        {
            // The offset counts backward from this slot; SetVisibleState uses 1 and 2 to look at
            // the two preceding slots.
            return user.Researchers.Workers[this.WorkerIndex - offset];
        }

        protected override bool IsReserchWorker()
        {
            return true;
        }
    }
}
