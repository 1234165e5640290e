/*
 * Base for action panel tab headers. A full Refresh asks the subclass for the nearest ProgressInfo
 * and the badge text, then updates the progress fields. A normalized refresh only re-reads time
 * and progress from the cached ProgressInfo, so the timer keeps following the same item until the
 * next full refresh.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public abstract class BaseActionPanelTabContext : RefreshableContext
    {
        public readonly StringProperty Badge = new StringProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly BoolProperty IsInProgress = new BoolProperty();
        public readonly BoolProperty HasFreeBoost = new BoolProperty();
        public readonly StringProperty Time = new StringProperty();

        /// <summary>
        /// Set by Refresh; null before the first refresh or when the subclass has nothing to track.
        /// </summary>
        private ProgressInfo _nearest;

        protected BaseActionPanelTabContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            UpdateProgress(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            _nearest = GetNearest(user);
            Badge.Set(GetBage(user));
            UpdateProgress(user);
        }

        protected abstract ProgressInfo GetNearest(UserReadGuard user);

        protected abstract string GetBage(UserReadGuard user);

        protected virtual bool IsObjectInProgress(ConstructionObjInfo construction)
        {
            // An object counts as in progress only with positive time left and a known progress
            // value.
            return null != construction
                   && null != construction.LeftTime
                   && construction.LeftTime.Value.TotalSeconds > 0
                   && null != construction.Progress;
        }

        private void UpdateProgress(UserReadGuard user)
        {
            bool inProgress = false;
            string timeLeft = string.Empty;
            bool canBoost = false;
            float progress = 0f;
            if (null != _nearest)
            {
                System.TimeSpan? left = _nearest.GetLeftTime();
                int? curProgress = _nearest.GetProgress();
                // A time of zero or below, or a missing progress value, resets all four fields to
                // their idle defaults.
                inProgress = _nearest != null
                             && left.HasValue
                             && left.Value.TotalSeconds > 0
                             && curProgress.HasValue;
                if (inProgress)
                {
                    timeLeft = FormatHelper.GetDateTimeString(left.Value, mode: DateFormatModes.Short);
                    // The shop decides from the remaining time whether a free boost is available.
                    canBoost = user.Shop.IsFreeBoost(left.Value);
                    // A percentage such as 80 becomes 0.8.
                    progress = curProgress.Value/100f;
                }
            }
            IsInProgress.Set(inProgress);
            Time.Set(timeLeft);
            HasFreeBoost.Set(canBoost);
            Progress.Set(progress);
        }
    }
}
