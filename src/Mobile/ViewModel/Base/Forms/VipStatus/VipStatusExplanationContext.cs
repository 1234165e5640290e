/*
 * Drives the VIP status explanation form: one item context per VIP level from static data, with
 * flags for minimum level, maximum level and an active status. FillData is the fill step shared by
 * Initialize and Refresh, and it caches the player's level and points, which the item list and the
 * level-change handler then read. Items report clicks back through RefreshVipStatusLevelList,
 * which collapses other expanded rows and sets the scroll target. While a status is active,
 * normalized refreshes count down its remaining time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems;

namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    public class VipStatusExplanationContext : FormContext<VipStatusExplanationContext.State>
    {
        private int _points;
        public readonly ContextList<VipStatusLevelItemContext> VipStatusLevels = new ContextList<VipStatusLevelItemContext>();
        public readonly BoolProperty VipMaxLevel = new BoolProperty();
        public readonly BoolProperty MinLevel = new BoolProperty();
        public readonly BoolProperty VipStatusActive = new BoolProperty();
        public readonly StringProperty StatusActivationTime = new StringProperty();
        public readonly IntProperty ScrollToIndex = new IntProperty();
        /// <summary>
        /// Stays -1 until FillData copies the player's level.
        /// </summary>
        private int _currentLevel = -1;

        public class State
        {
            public bool BonusesOpen;
        }

        protected override void Initialize(UserReadGuard user)
        {
            // With the VIP feature off for this user, no title and no level data are set.
            if (!AppModel.Settings.Features.Vip.IsEnabled(user))
                return;

            TitleText.SetLocalizedValue("forms-vipStatusExplanation-headerTitle");

            FillData(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            FillData(user);

            // Expands the current level's rows once more after the rebuild; this is skipped when
            // the list is empty or bonuses were not requested open.
            if (VipStatusLevels == null || VipStatusLevels.Count == 0 || !CurrentState.BonusesOpen)
                return;
            
            foreach (var item in VipStatusLevels.List.Where(item => item.Level.Value == _currentLevel))
                item.ShowBonuses.Set(true);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Remaining time is measured against server time; at zero or below, the status shows
            // as inactive and the countdown stops until FillData enables it again.
            var diffTimeSpan = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
            if (diffTimeSpan.TotalMilliseconds <= 0)
            {
                VipStatusActive.Set(false);
                Subscriber.DisableOnNormalized();
                return;
            }

            var time = FormatHelper.GetDateTimeString(diffTimeSpan, DateFormatModes.ThreeValues, false, false, true, false);
            StatusActivationTime.Set(time);
        }

        protected override void OnDisabled()
        {
            ScrollToIndex.Set(-1);
        }

        private void FillData(UserReadGuard user)
        {
            user.Vip.VipLevelChanged.Subscribe(OnVipLevelChagedHandler);
            _currentLevel = user.Vip.VipLevel;
            _points = user.Vip.VipPoints;

            VipStatusLevels.Set(GetVipLevelItemList());

            MinLevel.Set(_currentLevel == 0);
            // With 5 static levels, level 4 or higher counts as max.
            VipMaxLevel.Set(_currentLevel >= StaticData.Current.VipData.VipLevels.Count - 1);
            VipStatusActive.Set(user.Vip.ActiveState != null);

            if (VipStatusActive.Value)
                Subscriber.EnableOnNormalized();
            else
                Subscriber.DisableOnNormalized();

            if(CurrentState.BonusesOpen)
                ScrollToIndex.Set(_currentLevel - 1);
        }

        private void OnVipLevelChagedHandler(UserReadGuard user)
        {
            // Reads the level cached by the last FillData, not the user passed in.
            VipMaxLevel.Set(_currentLevel >= StaticData.Current.VipData.VipLevels.Count - 1);
        }

        private IEnumerable<VipStatusLevelItemContext.Params> GetVipLevelItemList()
        {
            var sourceList = new List<VipLevelInfo>(StaticData.Current.VipData.VipLevels);

            foreach (var item in sourceList)
            {
                // Yields lazily, one Params per level from a copy of the static list; only the
                // player's own level starts expanded, and only when BonusesOpen is set.
                yield return new VipStatusLevelItemContext.Params
                {
                    LevleInfo = item,
                    CurrentLevel = _currentLevel,
                    ShowBonuses = CurrentState.BonusesOpen && item.Level == _currentLevel,
                    CallbackHandler = RefreshVipStatusLevelList,
                    Points = _points
                };
            }
        }
        
        /// <summary>
        /// Items call this after toggling their bonuses: every other expanded row is collapsed,
        /// then the list scrolls to the clicked level minus one.
        /// </summary>
        private void RefreshVipStatusLevelList(int level)
        {
            foreach (var item in VipStatusLevels.List.Where(item => item.Level.Value != level && item.ShowBonuses.Value))
            {
                item.ShowBonuses.Set(false);
            }

            ScrollToIndex.Set(level - 1);
        }

        public void GetPointsHandler()
        {
            using (var user = AppModel.ReadUser())
            {
                // Opens the black market on the VIP points category, passing whether the user's
                // black market has a VIP points item.
                VipItemsHelper.OpenBlackMarket(user.BlackMarket.HasVipPointsItem(), Categories.VipPoints);
            }
        }

        public void ActivateStatusHandler()
        {
            VipItemsHelper.ActivateStatusHandler(VipStatusActive);
        }
    }
}
