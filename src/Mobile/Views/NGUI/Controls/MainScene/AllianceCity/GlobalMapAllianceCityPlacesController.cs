/*
 * Global map items controller for alliance city place views and their contexts, with no added
 * behaviour.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.AllianceCity
{
	public class GlobalMapAllianceCityPlacesController : NGUIGlobalMapItemsController<GlobalMapAllianceCityPlaceView, GlobalMapAllianceCityPlaceContext>
	{
	}
}
