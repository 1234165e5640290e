/*
 * A popup context that is given a close callback taking a bool, and that is told when it has
 * closed.
 */
using System;

namespace Assets.Core.ViewModel.Common.Contextes
{
    public interface IPopupContext
    {
        void SetCloseAction(Action<bool> action);

        void OnClosed();
    }
}
