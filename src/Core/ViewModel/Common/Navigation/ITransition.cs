/*
 * Starts a transition and takes a single Action callback.
 */
using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface ITransition
    {
        void RunTransition(Action callback);
    }
}
