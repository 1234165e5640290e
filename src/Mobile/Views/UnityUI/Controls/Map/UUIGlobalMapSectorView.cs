/*
 * Sector item view whose only change is returning true for UpdateBindingsOnContextUpdate, a switch
 * declared by the base view.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public class UUIGlobalMapSectorView : UUIGlobalMapItemView<GlobalMapSectorContext>
    {
	    protected override bool UpdateBindingsOnContextUpdate
	    {
		    get { return true; }
	    }
	}
}
