/*
 * Runs open and close animations on an IAnimatedForm with a FormOpenMethod and takes an Action to
 * report completion. SetClickActive switches click handling on or off while animations run.
 */
using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface IAnimationFormController
    {
        void AnimateOpenForm(IAnimatedForm form, FormOpenMethod method, Action onOpened);
        void AnimateCloseForm(IAnimatedForm form, FormOpenMethod method, Action onClosed);
        void SetClickActive(bool active);
    }
}
