/*
 * Map items controller for alliance city views and their contexts, with no added behaviour.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.AllianceCity
{
	public class GlobalMapAllianceCitiesController : TowerMapItemsController<GlobalMapAllianceCityView, GlobalMapAllianceCityContext>
	{
	}
}
