/*
 * Popup contract: open it with a state object and a callback taking a PopupType and a bool, then
 * close it or try to cancel it.
 */
using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface IPopup : IPopupState
    {
        void Open(object state, Action<PopupType, bool> closeCallback);
        void Close();
        void TryCancel();
    }
}
