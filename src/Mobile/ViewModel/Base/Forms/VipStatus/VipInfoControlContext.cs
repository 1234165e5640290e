/*
 * Builds the VIP info tab. Each Refresh reads the user's VIP level and points together with the
 * static VIP level table. From these it derives the level flags, the localized labels, one
 * progress-strip row per level and an overall progress fraction. Refreshes are tied to the VIP
 * active-state change event. While the status is active, Refresh also turns on normalized-time
 * updates so RefreshOnNormalized can show the remaining activation time, and that method turns
 * them off again once the state is gone or has run out. The handlers at the end open the black
 * market, delegate status activation or open the explanation form.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    public class VipInfoControlContext : RefreshableContext
    {
        public readonly BoolProperty MaxLevelAchieved = new BoolProperty();
        public readonly BoolProperty MinLevel = new BoolProperty();
        public readonly BoolProperty VipStatusActive = new BoolProperty();

        public readonly DoubleProperty ProgressValue = new DoubleProperty();
        public readonly IntProperty VipLevel = new IntProperty(-1);
        public readonly IntProperty VipPoints = new IntProperty();
        public readonly IntProperty NextVipLevelPoints = new IntProperty();
        public readonly StringProperty NextEnterPoints = new StringProperty();
        public readonly StringProperty DaysInSerie = new StringProperty();
        public readonly StringProperty StatusActivationTime = new StringProperty();
        public readonly ContextList<VipProgressItemContext> VipRangeList = new ContextList<VipProgressItemContext>();


        public VipInfoControlContext()
        {
            
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Vip.VipActiveStateChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            VipLevel.Set(user.Vip.VipLevel);
            MinLevel.Set(VipLevel == 0);

            var vipLevels = StaticData.Current.VipData.VipLevels;

            // The level is compared with the last index of the table, so the table is indexed by
            // level. For example, with 6 entries, level 5 is the maximum.
            MaxLevelAchieved.Set(VipLevel == vipLevels.Count - 1);

            VipPoints.Set(user.Vip.VipPoints);

            // At the top level there is no next entry, so the current level is reused to keep the
            // index in range. For example, level 3 of 6 reads entry 4, while level 5 reads entry
            // 5.
            var nextLevel = MaxLevelAchieved ? VipLevel : VipLevel + 1;
            var nextLevelPoints = vipLevels[nextLevel].PointsToGet;

            NextEnterPoints.SetLocalizedValue("forms-vipStatus-vipInfoTab-NextEnterPointLabel",
                user.Vip.VipPointsToAddNext);

            DaysInSerie.SetLocalizedValue("forms-vipStatus-vipInfoTab-DaysInARowWithDaysLabel", user.Vip.DaysInSerie);

            VipStatusActive.Set(user.Vip.ActiveState != null);
            // Points still missing for the next level. For example, a threshold of 1000 with 750
            // points gives 250. At the top level it measures against the current level's own
            // threshold.
            NextVipLevelPoints.Set(nextLevelPoints - VipPoints);

            if (VipStatusActive)
            {
                // This is the only place the per-tick updates are switched on. RefreshOnNormalized
                // switches them off.
                Subscriber.EnableOnNormalized();
            }

            // Runs after VipLevel and VipStatusActive are set, because GetProgressItemParamsList
            // reads both of them.
            VipRangeList.Set(GetProgressItemParamsList());

            if (MaxLevelAchieved)
            {
                // At the top level the bar is shown full and the range calculation is skipped.
                ProgressValue.Set(1);
                return;
            }

            // Entries whose PointsToGet is not positive are left out, so the helper receives only
            // positive thresholds, widened to long, to place the current points within.
            var rangeValues = vipLevels.Where(level => level.PointsToGet > 0).Select(level => (long)level.PointsToGet).ToList();

            var progressValue = GlobalEventsHelper.GetRangeProgressValue(rangeValues, VipPoints);
            ProgressValue.Set(progressValue);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // With no active state the status is hidden and the time updates stop, so this method
            // is not called again until Refresh re-enables it.
            if (user.Vip.ActiveState == null)
            {
                VipStatusActive.Set(false);
                Subscriber.DisableOnNormalized();
                return;
            }

            // Remaining time is the end of the active period minus the normalized current time.
            var remainingTime = user.Vip.ActiveState.EndTime - user.Normalization.Time;

            // An elapsed period is handled like a missing one, so the flag clears as soon as the
            // end time passes.
            if(remainingTime.TotalMilliseconds <= 0)
            {
                VipStatusActive.Set(false);
                Subscriber.DisableOnNormalized();
                return;
            }

            var timeString = remainingTime.GetDateTimeString(DateFormatModes.ThreeValues);
            StatusActivationTime.Set(timeString);
        }

        /// <summary>
        /// Produces one row per static level, in table order, with the list index as SerialNamber.
        /// Achieved and current are judged against each entry's Level, using the VipLevel and
        /// VipStatusActive values already set by Refresh.
        /// </summary>
        private IEnumerable<VipProgressItemContext.Params> GetProgressItemParamsList()
        {
            var vipLevels = StaticData.Current.VipData.VipLevels;
            return vipLevels.Select((value, i) => new VipProgressItemContext.Params
            {
                RangeValue = value.PointsToGet,
                AchievedLevel = VipLevel >= value.Level,
                SerialNamber = i,
                CurrentLevel = VipLevel == value.Level,
                Active = VipStatusActive
            }).ToList();
        }

        public void GetPointsHandler()
        {
            // The read guard is held only while the black-market flag is read and the call is
            // made.
            using (var user = AppModel.ReadUser())
            {
                // Opens the black market at the VIP points category, passing whether the user's
                // black market currently has a VIP points item.
                VipItemsHelper.OpenBlackMarket(user.BlackMarket.HasVipPointsItem(),
                    Categories.VipPoints);
            }
        }

        public void ActivateStatusHandler()
        {
            // Passes the current active flag, so the helper receives the state as of the last
            // refresh.
            VipItemsHelper.ActivateStatusHandler(VipStatusActive);
        }


        public void ExplanationVipStatusCurrentLevelClickHandler()
        {
            // Opens the explanation form with the bonuses section expanded. The other handler
            // opens the same form with it collapsed.
            AppViewModel.Forms.Open(FormType.VipStatusExplanationForm, new VipStatusExplanationContext.State
                {
                    BonusesOpen = true
                });
        }

        public void ExplanationVipStatusClickHandler()
        {
            AppViewModel.Forms.Open(FormType.VipStatusExplanationForm, new VipStatusExplanationContext.State
            {
                BonusesOpen = false
            });
        }
    }
}
