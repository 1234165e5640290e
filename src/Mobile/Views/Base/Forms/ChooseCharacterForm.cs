/*
 * Form bound to ChooseCharacterFormContext that only reports FormType.ChooseCharacterForm;
 * everything else is inherited.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.ChooseHeroForm;

namespace Assets.Mobile.Views.Base.Forms
{
    public class ChooseCharacterForm : Form<ChooseCharacterFormContext>
    {
        public override FormType Type
        {
            get { return FormType.ChooseCharacterForm; }
        }
    }
}
