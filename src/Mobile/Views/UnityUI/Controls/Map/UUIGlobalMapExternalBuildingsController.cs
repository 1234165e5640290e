/*
 * Binds the generic map item controller to external building views and their contexts.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public class UUIGlobalMapExternalBuildingsController : UUIGlobalMapItemsController
		<UUIGlobalMapExternalBuildingView, GlobalMapExternalBuildingContext>
	{ }
}
