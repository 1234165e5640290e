/*
 * Shows a message with a countdown to a deadline held in the state. Set writes the message and the
 * first time value. Subscribe always turns on normalized ticks, so RefreshOnNormalized recomputes
 * the remaining time on each tick. The popup closes itself once the deadline is reached.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using IDeadlineState = Assets.Core.ViewModel.Common.Navigation.IDeadlineState;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class TimerPopupContext : CloseByTimerPopupContextRefreshable<TimerPopupContext.State>
    {
        private TimeSpan _timer;

        public readonly StringProperty TextInfo = new StringProperty();
        public readonly StringProperty Timer = new StringProperty();
        
        public class State : IDeadlineState
        {
            public string Message;

            public DateTime? Deadline
            {
                get;
                set;
            }
        }

        protected override void Set()
        {
            TextInfo.Set(CurrentState.Message);
            SetTimer();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetTimer();
        }

        private void SetTimer()
        {
            // Without a state or a deadline, nothing is computed and the timer text is left as it
            // was.
            if (CurrentState == null || CurrentState.Deadline == null)
                return;

            // The remaining time uses server time, not the device clock. For example, a deadline
            // at 12:00:30 with server time 12:00:00 gives 30 seconds.
            _timer = CurrentState.Deadline.Value - AppModel.ServerTime.UtcNow;
            if (_timer.TotalSeconds <= 0)
            {
                // At zero or below the popup closes, but the code falls through and still formats
                // the last value.
                ClosePopup();
            }

            Timer.Set(FormatHelper.GetDateTimeString(_timer, DateFormatModes.Full));
        }
    }
}
