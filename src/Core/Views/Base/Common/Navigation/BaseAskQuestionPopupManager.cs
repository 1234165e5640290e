/*
 * On Subscribe, registers OnAskQuestion for GlobalEventAskQuestion events through StaticEvent's
 * main-thread subscription, under a fixed key. The base handler does nothing, and derived managers
 * override it.
 */
using System;
using Assets.Core.Dependencies.Locator;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public class BaseAskQuestionPopupManager : ISubscribable
    {
        void ISubscribable.Subscribe()
        {
            StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAskQuestion>("AskQuestionPopupManager.OnAskQuestion",
                                                                           OnAskQuestion);
        }

        protected virtual void OnAskQuestion(GlobalEventAskQuestion globalEvent)
        {
        }
    }
}
