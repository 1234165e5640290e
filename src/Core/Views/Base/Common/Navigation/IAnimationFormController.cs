/*
 * Animates a form opening or closing by a FormOpenMethod, then invokes the given callback;
 * SetClickActive toggles click handling.
 */
using System;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public interface IAnimationFormController
    {
        void AnimateOpenForm(IAnimatedForm form, FormOpenMethod method, Action onOpened);

        void AnimateCloseForm(IAnimatedForm form, FormOpenMethod method, Action onClosed);
        void SetClickActive(bool active);
    }
}
