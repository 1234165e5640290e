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
            // Casts through int so a mode value of another enum type can be compared with
            // GlobalMapModes.
            get { return (GlobalMapModes)(int)AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode == GlobalMapModes.Towers; }
        }
    }
}
