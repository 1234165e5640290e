/*
 * Binds the aggressive packs form type to a view whose context is
 * MilitaryAggressivePacksFormContext.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Forms.AgressivePacks;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryAggressivePacksForm : Form<MilitaryAggressivePacksFormContext>
    {
        public override FormType Type
        {
            get { return FormType.AggressivePacksForm; }
        }
    }
}
