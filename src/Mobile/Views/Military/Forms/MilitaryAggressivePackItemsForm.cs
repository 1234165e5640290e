/*
 * Binds the aggressive pack items form type to a view whose context is
 * MilitaryAggressivePackFormContext.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Forms.AgressivePacks;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryAggressivePackItemsForm : Form<MilitaryAggressivePackFormContext>
    {
        public override FormType Type
        {
            get { return FormType.AggressivePackItemsForm; }
        }
    }
}
