/*
 * Form view bound to BlackMarketExtendedContext whose Type property reports
 * FormType.BlackMarketForm for this context.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Forms.BlackMarket
{

    public class NordsBlackMarketForm : Form<BlackMarketExtendedContext>
    {

        public override FormType Type
        {
            get { return FormType.BlackMarketForm; }
        }

    }
}
