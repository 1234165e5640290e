using System;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.Base.Common
{
    /// <summary>
    /// A popup view. The popup manager opens it with a state and a close callback; the popup (or
    /// its context, through the close action) asks to be closed by calling that callback, and the
    /// manager then closes it. The context is enabled only while the popup is open.
    /// </summary>
    public abstract class Popup : BaseView, IPopup
    {
        private Action<PopupType, bool> _closeCallback;

        public abstract PopupType Type { get; }

        public virtual bool IsModal
        {
            get { return false; }
        }

        public bool IsOpened { get; private set; }

        public void Open(object state, Action<PopupType, bool> closeCallback)
        {
            _closeCallback = closeCallback;
            IsOpened = true;

            // The state is applied before the context is enabled, so it is available then.
            UpdateContextState(state);

            if (gameObject.activeSelf)
            {
                EnableContext();
            }
            else
            {
                gameObject.SetActive(true);
            }

            OnOpened();
        }

        public void Close()
        {
            if (!IsOpened)
            {
                return;
            }

            IsOpened = false;
            _closeCallback = null;
            gameObject.SetActive(false);
            OnClosed();
        }

        public void TryCancel()
        {
            OnTryCancel();
        }

        /// <summary>
        /// Asks the manager to close this popup, at once when sync is set and otherwise on the next
        /// frame. Does nothing when the popup is not open.
        /// </summary>
        protected void Close(bool sync)
        {
            if (IsOpened && _closeCallback != null)
            {
                _closeCallback(Type, sync);
            }
        }

        protected override void EnableContext()
        {
            if (IsOpened)
            {
                base.EnableContext();
            }
        }

        /// <summary>
        /// Hands the state to a context that takes one.
        /// </summary>
        protected virtual void UpdateContextState(object state)
        {
            var stateContext = Context as IPopupContextWithState;
            if (stateContext != null)
            {
                stateContext.SetState(state);
            }
        }

        protected virtual void OnOpened()
        {
        }

        protected virtual void OnClosed()
        {
        }

        /// <summary>
        /// Cancelling closes the popup unless a subclass handles it.
        /// </summary>
        protected virtual void OnTryCancel()
        {
            Close(false);
        }
    }
}
