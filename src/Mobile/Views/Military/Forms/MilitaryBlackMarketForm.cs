/*
 * Form bound to MilitaryBlackMarketContext that reports FormType.BlackMarketForm; everything else
 * comes from the Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryBlackMarketForm : Form<MilitaryBlackMarketContext>
    {
        public override FormType Type { get { return FormType.BlackMarketForm; } }
    }
}
