/*
 * Popup that adds an Open overload taking an IDeadlineState in place of IPopup's untyped state
 * object.
 */
using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface ICloseByTimerPopup:IPopup
    {
        void Open(IDeadlineState state, Action<PopupType, bool> closeCallback);
    }
}
