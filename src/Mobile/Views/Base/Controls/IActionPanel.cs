/*
 * Action panel with a settable open flag, a state-change event that carries a bool, and a method
 * that takes the opened value for that event.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.Views.Base.Controls
{
    public interface IActionPanel
    {
        event Action<bool> OnStateChanged; //IsOpened=true
        bool IsOpened { get; set; }
        void InvokeOnStateChanged(bool opened); //Invoke manually
    }
}
