using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Navigation
{
    /// <summary>
	/// Представление навигационной панели
	/// </summary>
	public class MainNavigationView : BaseView<MainNavigationContext>
	{

	}
}
