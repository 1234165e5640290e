/*
 * Drives the main-scene offer button for an active trigger promotion: visibility, timer text,
 * automatic opening of the offer popup, and an icon that changes over the promotion's lifetime.
 * Set(user) fetches the active promotion when triggers are enabled and passes it to Set(user,
 * value). That overload hands it to OfferInfo and reacts only when the valid promotion's id
 * changes: it updates visibility, hooks OfferInfo.Deactivated, builds a random icon queue and
 * resubscribes. Each normalized refresh dequeues the icons that are due by hours elapsed since
 * GivenTime. OnOfferDeactivated hides the button and stops normalized refreshes.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.Views.Base.Controls.Wizard;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class MainSceneOffersContext : MainUiButtonContext, ISettableContext2<UserTriggerPromotion>
    {
        /// <summary>
        /// Caps the number of icon changes and is also the count of distinct icon ids (0 to 3) the
        /// queue draws from.
        /// </summary>
        private const int MaxChangesCount = 4;
        /// <summary>
        /// Icon ids still to show, in order; each id appears at most once.
        /// </summary>
        private Queue<int> _iconsQueue;
        /// <summary>
        /// Queue length at generation: promotion length in whole hours, clamped to 1..4.
        /// </summary>
        private int _totalChangesCount;

        public readonly IntProperty IconId = new IntProperty();
        public readonly MainSceneOfferInfoContext OfferInfo = new MainSceneOfferInfoContext();

        public MainSceneOffersContext() { }

        public void Set(UserReadGuard user, UserTriggerPromotion value)
        {
            if (value == null)
                return;

            // Valid promotion before and after Set, compared to detect a new promotion.
            var oldProtomotion = OfferInfo.GetValidProtomotion(user);

            OfferInfo.Set(user, value);

            var newProtomotion = OfferInfo.GetValidProtomotion(user);

            // With no valid promotion, or the same id, visibility, icon queue and subscriptions
            // stay as they are, so setting the same promotion again does not reshuffle icons.
            if (newProtomotion == null || (oldProtomotion != null && oldProtomotion.PromotionId == newProtomotion.PromotionId))
                return;

            IsVisible.Set(OfferInfo.IsActive.Value);
            // Attached only for an active offer; OnOfferDeactivated detaches it.
            if (OfferInfo.IsActive.Value)
                OfferInfo.Deactivated += OnOfferDeactivated;

            GenerateIconsQueue(newProtomotion);

            MarkAsDirtyAndResubscribe();
        }

        public override void Set(UserReadGuard user)
        {
            if (!AppModel.Triggers.Enabled)
                return;

            var activePromotion = user.Triggers.GetActivePromotion();

            if (activePromotion != null && activePromotion.IsActive)
                Set(user, activePromotion);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Normalized refreshes, which update the timer and icons, run only while the promotion
            // is valid.
            if (OfferInfo.IsProtomotionValid(user))
                Subscriber.EnableOnNormalized();
        }

        protected override void Refresh(UserReadGuard user)
        {
            var protomotion = OfferInfo.GetValidProtomotion(user);

            if (protomotion == null)
                return;

            TimerText.Set(GetTimerText(user));

            // Opens the offer popup automatically on each refresh while the promotion is not read,
            // first-opening conditions are met and no wizard is running.
            if (protomotion.State == TriggerPromotionStateId.NotRead && AutoFirstOpenContext.IsConditionsSatisfied && !HasWizard())
                AppViewModel.Popups.Open(PopupType.OfferPopup, protomotion);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            base.RefreshOnNormalized(user);
            // After the base normalized refresh, catches the icon up with the elapsed time.
            SetNextIconIfNeed(OfferInfo.GetValidProtomotion(user));
        }

        private static bool HasWizard()
        {
            return WizardManager.Instance != null && WizardManager.Instance.HasActiveWizard;
        }

        public override void OnClick()
        {
            UserTriggerPromotion promotion;
            using (var guard = AppModel.ReadUserOrUseCurrent())
                promotion = OfferInfo.GetValidProtomotion(guard);

            // Promotion is read under the guard; the popup opens after the guard is disposed.
            if (promotion == null)
                return;

            AppViewModel.Popups.Open(PopupType.OfferPopup, promotion);
        }

        private void OnOfferDeactivated()
        {
            IsVisible.Set(false);
            OfferInfo.Deactivated -= OnOfferDeactivated;
            Subscriber.DisableOnNormalized();
        }

        protected override string GetTimerText(UserReadGuard user)
        {
            return GetTime(OfferInfo.TimeLeft);
        }

        protected override bool GetVisibility(UserReadGuard user)
        {
            return OfferInfo.IsActive.Value;
        }

        protected virtual void GenerateIconsQueue(UserTriggerPromotion promotion)
        {
            if (promotion == null)
                return;

            var totalHours = (promotion.ValidTill - promotion.GivenTime).TotalHours;
            // Example: ValidTill minus GivenTime of 2.9 h truncates to 2 changes; 30 min gives 0,
            // clamped to 1; 10 h clamps to 4.
            _totalChangesCount = UnityEngine.Mathf.Clamp((int)totalHours, 1, MaxChangesCount);

            var random = new Random();
            var numbers = new[] { false, false, false, false };
            _iconsQueue = new Queue<int>(_totalChangesCount);

            for (int i = 0; i < _totalChangesCount; i++)
            {
                int value;
                // Redraws until an unused id turns up; at most 4 picks from 4 ids, so a free id
                // always remains.
                do
                {
                    value = random.Next(0, MaxChangesCount);
                } while (numbers[value]);

                _iconsQueue.Enqueue(value);
                numbers[value] = true;
            }

            // Applies changes already due, so a promotion set late starts on the matching icon.
            SetNextIconIfNeed(promotion);
        }

        private void SetNextIconIfNeed(UserTriggerPromotion promotion)
        {
            if (_iconsQueue == null || _iconsQueue.Count == 0)
                return;

            if (promotion == null)
                return;

            var promotionCreatedOnServer = AppModel.ServerTime.UtcNow - promotion.GivenTime;

            // Elapsed hours since GivenTime, rounded up and clamped to 1..4; e.g. 1.2 h gives 2.
            var changesToShow = UnityEngine.Mathf.Clamp((int)Math.Ceiling(promotionCreatedOnServer.TotalHours), 1, MaxChangesCount);
            var maxChangesCountToApply = _totalChangesCount - changesToShow;

            // maxChangesCountToApply is how many ids should stay queued; a negative value, or one
            // not below the queue size, means nothing is due yet.
            if (maxChangesCountToApply < 0 || maxChangesCountToApply >= _iconsQueue.Count)
                return;

            // Trace: total 4, 2.5 h elapsed gives changesToShow 3 and keeps 1; with 4 queued, 3
            // are dequeued and IconId ends on the third. With a fresh queue of 4 and 0.5 h
            // elapsed, one is dequeued.
            var changesToApply = _iconsQueue.Count - maxChangesCountToApply;
            for (var j = 0; j < changesToApply; j++)
                IconId.Set(_iconsQueue.Dequeue());
        }
    }

}
