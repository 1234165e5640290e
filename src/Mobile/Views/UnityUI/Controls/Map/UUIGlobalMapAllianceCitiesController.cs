/*
 * Items controller pairing alliance city views with GlobalMapAllianceCityContext; everything else
 * is inherited.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
    public class UUIGlobalMapAllianceCitiesController : UUIGlobalMapItemsController<UUIGlobalMapAllianceCityView, GlobalMapAllianceCityContext>
    {
    }
}
