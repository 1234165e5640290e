/*
 * Binds this view to the app-wide WaitingView context right after the base Awake.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Navigation
{
    public class WaitingViewDataContext : BaseView
	{
		protected override void Awake()
		{
			base.Awake();
			Context = AppViewModel.WaitingView;
		}
	}
}
