/*
 * Drives the dragon battle tab: it turns the user's dragon model into bindable properties for
 * monster health, energy, points and the refresh countdown, and passes hits to the shared
 * animation context. Subscribe always listens for dragon changes. It listens for normalized ticks
 * only while a hits or battles refresh timer is running. Refresh recomputes every property,
 * reloads the unit when the monster comes back to life, and updates the countdown. Player actions
 * arrive through OnHit, OnBuyEnergy and OnGetReward. Commands started by the last two mark the
 * context dirty and resubscribe when they finish, so Subscribe decides again which timers to
 * watch.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon.Commands;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonBattleContext : RefreshableContext
    {
        #region PublicData

        public readonly IntProperty Health = new IntProperty();

        public readonly IntProperty MaxHealth = new IntProperty();

        /// <summary>
        /// Health as a fraction, computed in Refresh as health divided by 100; for example, health
        /// 37 gives 0.37.
        /// </summary>
        public readonly FloatProperty HealthPart = new FloatProperty();

        public readonly IntProperty Points = new IntProperty();

        public readonly BoolProperty IsKilled = new BoolProperty();

        /// <summary>
        /// Share of hits left, HitsCount divided by MaxHits; for example, 3 of 10 gives 0.3.
        /// </summary>
        public readonly FloatProperty Energy = new FloatProperty();

        public readonly BoolProperty BattlesExpired = new BoolProperty();

        public readonly BoolProperty ShowPopup = new BoolProperty();

        /// <summary>
        /// Formatted countdown, set only by ResetDynamicData.
        /// </summary>
        public readonly StringProperty EnergyRefreshTime = new StringProperty();

        public readonly IntProperty EnergyPrice = new IntProperty();

        public readonly IntProperty PrizePoints = new IntProperty();

        /// <summary>
        /// Fired at the start of each OnHit, before the model is edited.
        /// </summary>
        public readonly TriggerProperty OnHitTaken = new TriggerProperty();
        
        #endregion


        #region PrivateData

        private const int MaxEnemyHealth = 100;

        private readonly DragonInfoAnimationContext _animationContext;

        /// <summary>
        /// True from sending DragonRefreshMonsterCmd until its finish callback runs. While it is
        /// true, Refresh also treats zero hits as a pending refresh after the hits timer reaches 0.
        /// </summary>
        private bool _isHitsOrDragonRefreshSent;

        /// <summary>
        /// Passed by reference to DragonHelpers.CheckAndExecuteDragonRefreshing from both Subscribe
        /// and RefreshOnNormalized, so that helper can keep it between calls.
        /// </summary>
        private DateTime _currentDate;

        #endregion


        #region Builders

        /// <summary>
        /// The animation context is created by the parent DragonInfoContext and shared with its
        /// other tabs.
        /// </summary>
        public DragonBattleContext(DragonInfoAnimationContext animationContext)
        {
            _animationContext = animationContext;
        }

        #endregion


        #region Override

        protected override void Subscribe(UserReadGuard user)
        {
            // The hits timer counts only while hits are used up and seconds remain.
            var isHitsRefreshTimerActive = user.Dragon.HitsCount == 0
                                           && user.Dragon.GetLeftHitsRefreshSeconds() > 0;

            // The battles timer counts only while the daily fight cap is reached and seconds
            // remain.
            var isBattlesRefreshTimerActive = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay
                                              && user.Dragon.GetLeftBattlesRefreshSeconds() > 0;

            // After hits & (dragon refresh or dragon activating) refresh timer subscribing
            // Subscribing this way to avoid multiple calling
            if (isHitsRefreshTimerActive || isBattlesRefreshTimerActive)
                Subscriber.EnableOnNormalized(user);

            Subscriber.Enable(user.Dragon.OnChanged);

            // ExecuteHitsRefreshing is the action the helper runs when it finds a dragon refresh
            // due.
            DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref _currentDate, ExecuteHitsRefreshing);
        }

        protected override void OnEnabled()
        {
            // Reloads the monster model each time the tab is enabled, reusing the current user
            // guard if one is open.
            using (var user = AppModel.ReadUserOrUseCurrent())
                SetUnit(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // A tick updates only the countdown text and the refresh check, not the full property
            // set.
            ResetDynamicData(user);

            DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref _currentDate, ExecuteHitsRefreshing);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var currentMonsterHealth = user.Dragon.GetCurrentMonsterHealth();

            // Health within double.Epsilon of zero counts as dead.
            var monsterIsDead = Math.Abs(currentMonsterHealth) <= double.Epsilon;

            var battlesExpired = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;

            var hitsPointsExpired = user.Dragon.HitsCount == 0;

            var hitsTimerValue = user.Dragon.GetLeftHitsRefreshSeconds();

            // For example, HitsCount 0 with timer 0 and no request sent gives false, so zero hits
            // alone does not show the popup.
            var dragonRefreshGathered = hitsPointsExpired && (hitsTimerValue > 0 || _isHitsOrDragonRefreshSent);


            // The cast truncates, so 37.8 shows as 37.
            Health.Set((int) currentMonsterHealth);
            MaxHealth.Set(MaxEnemyHealth);
            HealthPart.Set((float)currentMonsterHealth / 100);
            // Set returns whether the value changed; the unit reload below depends on it.
            var isKilledChanged = IsKilled.Set(monsterIsDead);
            Points.Set((int)user.Dragon.Points);
            Energy.Set((float)user.Dragon.HitsCount / AppModel.Settings.Features.Dragon.MaxHits);
            BattlesExpired.Set(battlesExpired);
            EnergyPrice.Set((int)AppModel.Settings.Features.Dragon.HitsRefreshPrice);
            PrizePoints.Set((int)user.Dragon.BattleRewardPoints);

            ShowPopup.Set(monsterIsDead || battlesExpired
                                        || dragonRefreshGathered);

            // Reloads the unit only on a dead-to-alive change, for example after a refresh
            // restores the monster, so the new monster starts idle.
            if (isKilledChanged && !monsterIsDead)
                SetUnit(user);

            // On a full refresh the countdown is rewritten only when one of these timers matters.
            if (dragonRefreshGathered || battlesExpired)
                ResetDynamicData(user);
        }

        #endregion


        #region Private

        /// <summary>
        /// The battles countdown takes precedence over the hits countdown. With neither active, or
        /// with a negative value, the text shows zero; for example, 3600 seconds is formatted as
        /// one hour in ThreeValues mode.
        /// </summary>
        private void ResetDynamicData(UserReadGuard user)
        {
            double timeToHitsRefresh;

            var battlesExpired = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;

            if (battlesExpired)
                timeToHitsRefresh = user.Dragon.GetLeftBattlesRefreshSeconds();
            else
                timeToHitsRefresh = user.Dragon.HitsCount == 0 ? user.Dragon.GetLeftHitsRefreshSeconds() : 0;

            EnergyRefreshTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(timeToHitsRefresh > 0 ? timeToHitsRefresh : 0), DateFormatModes.ThreeValues));
        }

        private void SetUnit(UserReadGuard user)
        {
            // All returns true on an empty Hits list, so no hits also loads the monster as dead.
            var isDead = user.Dragon.Hits.All(hit => hit.Used);

            _animationContext.LoadUnit(user.Dragon.MonsterId, isDead);
        }

        private void ExecuteHitsBuying()
        {
            // Runs after the purchase is confirmed in OnBuyEnergy; on finish the context is marked
            // dirty and resubscribed.
            var hitsBuyingCmd = new DragonBuyHitsCmd();
            hitsBuyingCmd.IfFinished(MarkAsDirtyAndResubscribe).Execute();
        }

        public void ExecuteHitsRefreshing()
        {
            // A refresh already sent from this context is not sent again until its callback clears
            // the flag.
            if (_isHitsOrDragonRefreshSent)
                return;

            var dragonMonsterRefreshCmd = new DragonRefreshMonsterCmd();
            dragonMonsterRefreshCmd.IfFinished(() =>
                                               {
                                                   _isHitsOrDragonRefreshSent = false;
                                                   MarkAsDirtyAndResubscribe();
                                               }).Execute();

            _isHitsOrDragonRefreshSent = true;
        }

        #endregion


        #region Commands

        public void OnHit()
        {
            // The view gets the hit signal before the model changes.
            OnHitTaken.Set();

            using (var user = AppModel.EditUserOrUseCurrent())
            {
                var hit = user.Dragon.TryMakeHit();

                // Resubscribes when the hit fails or the hits run out, since that is when the hits
                // timer may need watching; otherwise marking dirty is enough.
                if (hit == null || user.Dragon.HitsCount == 0)
                    MarkAsDirtyAndResubscribe();
                else
                    MarkAsDirty();

                // The animation receives the monster's health after this hit.
                if (hit != null)
                    _animationContext.Hit(user.Dragon.GetCurrentMonsterHealth(),
                                          hit.Damage,
                                          hit.Points);
            }
        }

        public void OnBuyEnergy()
        {
            // The price is converted from the gold-valued setting; MiniBankHelper calls
            // ExecuteHitsBuying when the player confirms.
            var miniBankSettings = new MiniBankHelper.Params
                                   {
                                       Price = Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.HitsRefreshPrice),
                                       OnOkCallback = ExecuteHitsBuying
                                   };

            MiniBankHelper.ValidatePurchase(miniBankSettings);
        }

        public void OnGetReward()
        {            
            // Collecting the reward sends the same monster refresh command.
            ExecuteHitsRefreshing();
        }

        #endregion

        public class DragonHit
        {
            public int Damage;
        }
    }
}
