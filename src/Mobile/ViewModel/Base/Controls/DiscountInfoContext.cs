/*
 * Shows one discount's title, percentage and remaining time, and reports its expiry through a
 * callback. Set stores the state, then marks the context dirty and resubscribes. Refresh fills the
 * texts, and RefreshOnNormalized updates the countdown on each normalization. Once the time has
 * passed, it stops those updates and invokes the callback.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class DiscountInfoContext : RefreshableContext, ISettableContext<DiscountInfoContext.State>
    {
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty DiscountValue = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty ShowTime = new BoolProperty();

        private Discount _discount;
        private Action _onDiscountExpire;

        public DiscountInfoContext()
        {
        }

        public void Set(State state)
        {
            _discount = state.Discount;
            ShowTime.Set(state.ShowTime);
            _onDiscountExpire = state.OnDiscountExpire;

            // Needed so a new discount's texts are rebuilt and the time subscription is active
            // again after an earlier expiry.
            MarkAsDirtyAndResubscribe();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Subscribes even with no discount; RefreshOnNormalized returns early in that case.
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (_discount == null)
            {
                return;
            }

            var timeToExpired = _discount.ExpirationTime - user.Normalization.Time;

            // Exactly zero seconds still counts as running; only a negative span is treated as
            // expired.
            if (timeToExpired.TotalSeconds >= 0)
            {
                Time.Set(FormatHelper.GetDateTimeString(timeToExpired));
            }
            else
            {
                // Disabled before the callback, so the callback fires once rather than on every
                // later tick, even if the callback calls Set again.
                Subscriber.DisableOnNormalized();

                if (_onDiscountExpire != null)
                {
                    _onDiscountExpire();
                }
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_discount == null)
            {
                return;
            }

            DiscountValue.SetLocalizedValue("forms-global-variableWithPercentage", _discount.Value);
            // Uses DiscountValue.Value, so DiscountValue must be set first.
            Title.SetLocalizedValue("controls-discountInfoContext-discountFormat", _discount.Event.GlobalEventStaticDiscountData.ActiveEventText, DiscountValue.Value);
        }

        public class State
        {
            public Discount Discount;
            public bool ShowTime;
            public Action OnDiscountExpire;

            /// <summary>
            /// The two-argument form shows the time by default.
            /// </summary>
            public State(Discount discount, Action onExpire)
                : this(discount, onExpire, true)
            {
            }

            public State(Discount discount, Action onExpire, bool showTime)
            {
                Discount = discount;
                ShowTime = showTime;
                OnDiscountExpire = onExpire;
            }
        }
    }
}
