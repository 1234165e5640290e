using System;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using IDeadlineState = Assets.Core.ViewModel.Common.Navigation.IDeadlineState;

namespace Assets.Core.Views.Base.Common
{
    /// <summary>
    /// A popup that asks to be closed once the Deadline of its state has passed. A state without
    /// a deadline keeps the popup open until it is closed otherwise.
    /// </summary>
    public abstract class CloseByTimerPopup<TContext> : Popup<TContext>, ICloseByTimerPopup
        where TContext : class, IContext, IPopupContext, new()
    {
        private DateTime? _deadline;

        public void Open(IDeadlineState state, Action<PopupType, bool> closeCallback)
        {
            Open((object) state, closeCallback);
        }

        protected override void UpdateContextState(object state)
        {
            var deadlineState = state as IDeadlineState;
            _deadline = deadlineState != null ? deadlineState.Deadline : null;
            base.UpdateContextState(state);
        }

        protected void Update()
        {
            if (IsOpened && _deadline.HasValue && DateTime.UtcNow >= _deadline.Value)
            {
                _deadline = null;
                Close(false);
            }
        }
    }
}
