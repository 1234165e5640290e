/*
 * Map item view for locations; adds nothing to the base view.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public class UUIGlobalMapLocationView : UUIGlobalMapItemView<GlobalMapLocationContext>
	{
		
	}
}
