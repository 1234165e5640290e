/*
 * Registers the app-level view-model services with the locator at Department level for
 * AppViewModel. The two-type Register form pairs a requested type with the type to register for
 * it. Each Register returns the locator, so the calls chain.
 */
using Assets.Core.Dependencies.Locator;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Helpers.Deeplink;
using Assets.Mobile.ViewModel.Base.Login;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base
{
	[LocatorInitializer(typeof(AppViewModel), LocatorInitializerLevel.Department)]
	public class AppViewModelLocatorInitializer : ILocatorInitializer
	{
		public void Initialize(Locator locator)
		{
			locator
				.Register<MainSceneManager>()
				.Register<DeeplinkHelper>()
				.Register<ILoginManager, LoginManager>()
				.Register<BaseAskQuestionPopupManager, AskQuestionPopupManager>();
		}
	}
}
