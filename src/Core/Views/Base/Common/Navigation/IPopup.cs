/*
 * A popup state that opens with an object state and a close callback, and can close or try to
 * cancel.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using System;

namespace Assets.Core.Views.Base.Common.Navigation 
{
	public interface IPopup : IPopupState
    {
        void Open(object state, Action<PopupType, bool> closeCallback);

        void Close();

        void TryCancel();
    }
}
