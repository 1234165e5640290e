/*
 * Popup opened with a deadline state and a close callback. The alias makes IDeadlineState refer to
 * the type in ViewModel.Common.Navigation, not the one in Contextes.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;
using IDeadlineState = Assets.Core.ViewModel.Common.Navigation.IDeadlineState;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public interface ICloseByTimerPopup : IPopupState, IPopup
    {
        void Open(
            IDeadlineState state,
            Action<PopupType, bool> closeCallback
            );
    }
}
