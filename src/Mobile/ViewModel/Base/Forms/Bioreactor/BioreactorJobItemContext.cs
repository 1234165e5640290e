/*
 * Shows one bioreactor conversion type and starts it. The list in the bioreactor form calls Set on
 * every refresh and tick. Set rebuilds the resources, durations and progress from the user's
 * current jobs, and stores the type so OnStart can open the confirmation popup. Only on
 * confirmation does that popup run the start command.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ResourcesConversion;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Bioreactor
{
    /// <summary>
    /// One conversion of the bioreactor: what it takes, what it gives and how long it runs. A
    /// conversion starts after the player confirms its cost.
    /// </summary>
    public class BioreactorJobItemContext : SimpleContext, ISettableContext2<ResourcesConversionJobType>
    {
        public readonly ResourcesContext InResources = new ResourcesContext();
        public readonly ResourcesContext OutResources = new ResourcesContext();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly BoolProperty CanStart = new BoolProperty();

        /// <summary>
        /// Kept from the last Set so that OnStart knows which conversion to start.
        /// </summary>
        private ResourcesConversionJobType _type;

        /// <summary>
        /// A job only counts as running while it has a finish time. Jobs without one affect neither
        /// the progress nor the busy check.
        /// </summary>
        public void Set(UserReadGuard user, ResourcesConversionJobType type)
        {
            _type = type;
            InResources.Set(type.InResources);
            OutResources.Set(type.OutResources);
            Duration.Set(FormatHelper.GetDateTimeString(user.ResourcesConversion.GetJobDuration(type), DateFormatModes.Short));

            // Without conversion data, jobs stays null. The type then shows as idle and may start
            // whenever the input resources are enough.
            var jobs = user.ResourcesConversion.HasData ? user.ResourcesConversion.CurrentJobs : null;
            var job = jobs == null ? null : jobs.FirstOrDefault(j => j.TypeId == type.Id && j.ConversionFinishTime.HasValue);
            InProgress.Set(job != null);
            if (job != null)
                TimeLeft.Set(FormatHelper.GetDateTimeString(job.ConversionFinishTime.Value - user.Normalization.Time, DateFormatModes.Short));

            // Only one timed job per output resource may run at a time.
            var outputBusy = jobs != null && jobs.Any(j => j.OutResourceTypeId == type.OutResourceTypeId && j.ConversionFinishTime.HasValue);
            CanStart.Set(!outputBusy && user.Resources.IsEnough(type.InResources));
        }

        /// <summary>
        /// CanStart is checked again because the button may be pressed after the state changed. One
        /// conversion (count 1) is requested, and its id is captured before the popup opens.
        /// </summary>
        public void OnStart()
        {
            if (_type == null || !CanStart)
                return;

            var typeId = _type.Id;
            AppViewModel.Popups.Open(PopupType.BioreactorConversionConfirmationPopup,
                new MiniBankPurchaseConfirmationContext.State(_type.InResources, () => new StartResourceConversionJobCmd(typeId, 1).Execute()));
        }
    }
}
