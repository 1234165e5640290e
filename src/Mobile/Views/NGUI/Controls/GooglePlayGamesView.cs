/*
 * A view bound to GooglePlayGamesContext that adds nothing to its base view.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class GooglePlayGamesView : BaseView<GooglePlayGamesContext>
	{
	}
}
