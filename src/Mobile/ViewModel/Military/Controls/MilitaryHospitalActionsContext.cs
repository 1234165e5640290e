/*
 * Drives the hospital panel for healing troops lost in battle. SetLosses supplies the selected
 * losses, and Refresh turns them into healing and reviving prices, a healing time and a fill level
 * against the technology-based queue limit. Initialize and Subscribe pick up a healing that is
 * already running from the user's data. While time remains, RefreshOnNormalized updates the
 * countdown, the percentage and the gold boost price. The button handlers send the start, end and
 * boost commands and keep the in-progress and collect flags in step.
 */
namespace Assets.Mobile.ViewModel.Military.Controls
{
    using Assets.Core.Model;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common;
    using Assets.Core.Model.Gameplay.Shop;
    using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
    using Assets.Core.Model.Gameplay.Shop.Commands;
    using Assets.Core.Model.Gameplay.Troops;
    using Assets.Core.Model.Network;
    using Assets.Core.Model.Network.GameServer;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.ViewModel.Common.Misc;
    using Assets.Core.Views.Base.Common.Misc;
    using Assets.Mobile.ViewModel.Base.Controls;
    using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;
    using Assets.Mobile.ViewModel.Base.Helpers;
    using Assets.Mobile.ViewModel.Base.Popups;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Resources = Assets.Core.Model.Gameplay.Common.Resources;

    public class MilitaryHospitalActionsContext: RefreshableContext
    {
        public readonly StringProperty QueueTimeMax               = new StringProperty();
        public readonly StringProperty QueueTimeCurrent           = new StringProperty();
        public readonly FloatProperty  QueueProgress              = new FloatProperty();
        public readonly FloatProperty  QueueLeftTime              = new FloatProperty();
        public readonly FloatProperty  ProgressHealing            = new FloatProperty();
        public readonly StringProperty ProgressHealingPercent     = new StringProperty();
        public readonly FloatProperty  ProgressLeftSeconds        = new FloatProperty();
        public readonly FloatProperty  ProgressLeftSeconds2       = new FloatProperty();
        public readonly StringProperty TimeHealingProgress        = new StringProperty();
        public readonly ResourcesContext PriceHealing = new ResourcesContext();
        public readonly ResourcesContext PriceReviving = new ResourcesContext();
        public readonly BoolProperty   HealingInProgress          = new BoolProperty();
        public readonly BoolProperty   CanGetTroops               = new BoolProperty();
        public readonly BoolProperty   IsOverQueue                = new BoolProperty();
        public readonly DoubleProperty HealingBoostPrice          = new DoubleProperty();
        public readonly BoolProperty   IsTroopsSelected           = new BoolProperty();
        public readonly BoolProperty   IsHealingEnable            = new BoolProperty();
        public readonly BoolProperty   IsMaxSelected              = new BoolProperty();

        private Troops _troops;
        private TroopsHealing _startedHealing;
        private TimeSpan _healingTime;
        private TimeSpan _healingTimeMax;
        private Resources _healingPrice;
        private Resources _revivingPrice;
        private Action<bool> _onButtonMaxAction;
        private Resources _healingBoostPrice;

        private bool _isOverQueue;

        public MilitaryHospitalActionsContext()
        {
        }

        public Action<bool> OnMaxSelectedAction
        {
            set { _onButtonMaxAction = value; }
        }

        /// <summary>
        /// Replaces any earlier selection with a new troop set built from the count of each keyed
        /// entry, then marks the context dirty so the next Refresh recalculates prices and time.
        /// </summary>
        public void SetLosses(Dictionary<int, HospitalTroopParams> value)
        {
            _troops = new Troops();
            foreach (var param in value)
            {
                _troops.AddTroops(param.Key, param.Value.Count);
            }
            MarkAsDirty();
        }

        protected override void OnEnabled()
        {
            // Shows a zero current queue time until Refresh has a selection to measure.
            QueueTimeCurrent.Set(FormatHelper.GetDateTimeString(new TimeSpan(0,0,0,0), DateFormatModes.ThreeValues));
        }
        
        protected override void Subscribe(UserReadGuard user)
        {
            // Normalized updates are switched back on only while the tracked healing still has
            // time left, so a finished healing does not restart the countdown.
            if (_startedHealing != null && _startedHealing.ConstructionInfo.LeftTime != null
                && _startedHealing.ConstructionInfo.LeftTime.Value.TotalSeconds > 0)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void Initialize(UserReadGuard user)
        {
            // The queue limit comes from researched technologies and is the denominator for
            // QueueProgress in Refresh.
            _healingTimeMax = user.Technologies.GetHospitalHealingQueueLimit();
            QueueTimeMax.Set(FormatHelper.GetDateTimeString(_healingTimeMax, DateFormatModes.ThreeValues));
            QueueTimeCurrent.Set(FormatHelper.GetDateTimeString(new TimeSpan(0,0,0,0), DateFormatModes.ThreeValues));
            PriceHealing.Uranium.NumbersProcessing = n => FormatHelper.FormatNumber(n);
            PriceHealing.Titanite.NumbersProcessing = n => FormatHelper.FormatNumber(n);
            PriceHealing.Money.NumbersProcessing = n => FormatHelper.FormatNumber(n);

            var t = user.Troops.Healing;
            if (t != null)
            {
                // Only the first entry of the user's healings is tracked. If it has no left time,
                // neither flag is set.
                _startedHealing = t.FirstOrDefault();
                if (_startedHealing == null || _startedHealing.ConstructionInfo.LeftTime == null)
                    return;
                if (_startedHealing.ConstructionInfo.LeftTime.Value.TotalSeconds > 0)
                {
                    Subscriber.EnableOnNormalized(user);
                    HealingInProgress.Set(true);
                }
                else
                {
                    // Zero or negative time left means the healing is over and its troops can be
                    // collected.
                    CanGetTroops.Set(true);
                }
            }
        }
        
        protected override void Refresh(UserReadGuard user)
        {
            // There is nothing to price until SetLosses has supplied troops.
            if (_troops == null)
                return;
            
            _healingPrice = user.Shop.GetHealingPrice(_troops, false);
            _revivingPrice = user.Shop.GetHealingPrice(_troops, true);
            _healingTime = user.Troops.GetHealingTime(_troops);

            // The subtraction is done on a clone, so _healingPrice keeps the full price that
            // OnButtonHealingClick checks. The remainder is passed to the price view as the
            // missing part.
            var leftRes = _healingPrice.Clone().Substract(user.Resources.Raw);
            PriceHealing.Set(_healingPrice, missingResources: leftRes);

            leftRes = _revivingPrice.Clone().Substract(user.Resources.Raw);
            PriceReviving.Set(_revivingPrice, missingResources: leftRes);

            var time = FormatHelper.GetDateTimeString(_healingTime, DateFormatModes.ThreeValues);
            QueueTimeCurrent.Set(time);

            // Example: a 30-minute heal against a 2-hour limit gives 0.25 as the progress. A
            // 3-hour heal gives 1.5, so the bar is clamped to 1 and the over-queue state is set.
            var divTime = _healingTime.TotalSeconds/_healingTimeMax.TotalSeconds;
            if (divTime < 1)
            {
                QueueProgress.Set((float)divTime);
            }
            else
            {
                QueueProgress.Set(1f);
                _isOverQueue = true;
            }
            IsOverQueue.Set(divTime > 1);
            IsTroopsSelected.Set(!_troops.IsEmpty);
            IsHealingEnable.Set(!IsOverQueue && IsTroopsSelected);
            // When the selection falls back under the limit after being over it, the max toggle is
            // cleared.
            if (_isOverQueue && divTime < 1)
            {
                _isOverQueue = false;
                IsMaxSelected.Set(false);
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Once the countdown reaches zero or disappears, the updates stop and the troops are
            // marked ready to collect.
            var time = _startedHealing.ConstructionInfo.LeftTime;
            if (time == null || time.Value.TotalSeconds <= 0)
            {
                OnStopHealing(true);
                return;
            }
            var sec = (float)time.Value.TotalSeconds;
            ProgressLeftSeconds.Set(sec);
            TimeHealingProgress.Set(FormatHelper.GetDateTimeString(time.Value, DateFormatModes.Short));
            var divTime = _startedHealing.ConstructionInfo.Progress;
            if (divTime != null)
            {
                // Progress is a percentage. For example, 40 gives 0.4 for the bar and the text
                // "40%".
                ProgressHealing.Set(divTime.Value/100f);
                ProgressHealingPercent.Set($"{divTime.Value}{"%"}");
            }

            _healingBoostPrice = user.Shop.GetHealingGoldPrice(_startedHealing);
            // A zero gold price leaves the last boost price shown unchanged.
            if (_healingBoostPrice.GoldMoney > 0)
            {
                HealingBoostPrice.Set(_healingBoostPrice.GoldMoney);
            }
        }

        #region Actions

        void OnStartHealing()
        {
            var f = new StartHealingCmd(_troops, false);

            // The starting handler switches the panel to in-progress before the server answers.
            // The error handler undoes this.
            f.IfStarting(cmd =>
            {
                HealingInProgress.Set(true);
                CanGetTroops.Set(false);
            })
            .IfOk(cmd =>
            {
                var s = (StartHealingCmd)cmd;
                var r = s.Response;
                _startedHealing = r.Value.StartedHealing;

                // Without a started-healing item in the response, no countdown is enabled,
                // although HealingInProgress stays true.
                if (_startedHealing == null)
                {
                    Debug.LogWarning("There no Started healing item!");
                    return;
                }

                Subscriber.EnableOnNormalized();
            })
            .IfError(cmd =>
            {
                HealingInProgress.Set(false);
                Subscriber.DisableOnNormalized();
            }).Execute();
        }

        /// <summary>
        /// The countdown calls this with true when time runs out, so the troops become collectable.
        /// A bought boost calls it with false.
        /// </summary>
        void OnStopHealing(bool canGet)
        {
            Subscriber.DisableOnNormalized();
            CanGetTroops.Set(canGet);
            HealingInProgress.Set(false);
            ProgressHealing.Set(0f);
            ProgressHealingPercent.Set($"{0}{"%"}");
        }

        protected void OnButtonMaxClick()
        {
            // Flips the toggle and passes its new value to the callback set through
            // OnMaxSelectedAction.
            IsMaxSelected.Set(!IsMaxSelected);
            _onButtonMaxAction(IsMaxSelected);
        }

        protected void OnButtonTechClick()
        {
            AppViewModel.Forms.Open(FormType.TechInfoForm, new Base.Forms.TechInfo.TechInfoContext.State(1216, false));
        }

        protected void OnButtonHealingClick()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // If any resource is short, a purchase popup opens with OnStartHealing as its
                // success action, so healing starts only after the shortfall is bought. Otherwise
                // healing starts at once, after the user guard has been released.
                var missingRes = MiniBankHelper.GetMissingResources(user, _healingPrice);
                if (missingRes != null && missingRes.GetAny().IsGreaterThanZero())
                {
                    Action successAction = OnStartHealing;
                    MiniBankHelper.OpenMissingResourcesPopup(_healingPrice, null, null, 0, MissingResourcesMode.ResourcesPacksOffers, null, successAction);
                    return;
                }
            }
            OnStartHealing();
        }

        protected void OnButtonRevivingClick()
        {
            // Confirms the reviving price first. The command is then sent with the same true flag
            // that Refresh used to get the reviving price.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = _revivingPrice,
                OnOkCallback = () =>
                {
                    var f = new StartHealingCmd(_troops, true);

                    f.IfStarting(cmd =>
                    {
                    })
                    .IfFinished(cmd =>
                    {
                    })
                    .IfError(cmd =>
                    {
                    }).Execute();
                }
            });
        }

        protected void OnButtonHealingTroopsEnd()
        {
            // This relies on _startedHealing being set by Initialize or a successful start. After
            // the end command finishes, the collect button is hidden.
            var f = new EndHealingCmd(_startedHealing.Id);

            f.IfFinished(cmd =>
            {
                CanGetTroops.Set(false);
            }).Execute();
        }

        protected void OnHealingBoostClick()
        {
            // Confirms the gold price last computed in RefreshOnNormalized. A successful boost
            // stops the countdown without marking the troops collectable.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = _healingBoostPrice,
                OnOkCallback = () =>
                {
                    var command = new BuyTroopsHealingBoostCmd(_startedHealing.Id);

                    command.IfOk(cmd =>
                    {
                        OnStopHealing(false);
                    })
                    .Execute();
                }
            });
        }
#endregion
    }
}
