using Assets.Mobile.ViewModel.Stormfall.Forms.BlackMarket;
using Assets.Mobile.Views.Base.Controls;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Stormfall.Forms
{
    /// <summary>
    /// Black market form. ResourceHeader is set in the inspector to show the player's resources.
    /// </summary>
    public class BlackMarketForm : Form<StormfallBlackMarketContext>
    {
        public HeaderResourcesView ResourceHeader;

        public override FormType Type
        {
            get { return FormType.BlackMarketForm; }
        }
    }
}
