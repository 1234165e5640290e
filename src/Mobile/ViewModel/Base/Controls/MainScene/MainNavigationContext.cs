/*
 * Opens the black market form when its button on the main scene's navigation panel is clicked.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    /// <summary>
    /// Navigation panel of the main scene.
    /// </summary>
    public class MainNavigationContext : SimpleContext
    {
        public virtual void OnShowBlackMarketClick()
        {
            // Each click passes a newly built State, never one kept from an earlier opening.
            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State());
        }
    }
}
