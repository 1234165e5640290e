/*
 * When Subscribe is called through ISubscribable, GlobalEventAskQuestion is subscribed on the main
 * thread. Each event goes to OnAskQuestion, which does nothing here, so subclasses override it.
 */
using Assets.Core.Dependencies.Locator;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Core.ViewModel.Common.Navigation
{
	public class BaseAskQuestionPopupManager : ISubscribable
	{
		void ISubscribable.Subscribe()
		{
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAskQuestion>("AskQuestionPopupManager.OnAskQuestion", this.OnAskQuestion);
		}

		protected virtual void OnAskQuestion(GlobalEventAskQuestion globalEvent)
		{
		}
	}
}
