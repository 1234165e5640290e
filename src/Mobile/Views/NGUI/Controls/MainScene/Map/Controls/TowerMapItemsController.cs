/*
 * Adds to the map item controllers a check of whether the global map is in towers mode.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
    public abstract class TowerMapItemsController<TView, TContext> : NGUIGlobalMapItemsController<TView, TContext>
        where TView : NGUIGlobalMapItemView<TContext>
        where TContext : GlobalMapItemContext
    {
        protected static bool IsTowersMode
        {
            // Read from the main scene context on every access, so it reflects the current mode
            // rather than a cached value.
            get { return AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.Value == BaseGlobalMapContext.GlobalMapStates.Towers; }
        }
    }
}
