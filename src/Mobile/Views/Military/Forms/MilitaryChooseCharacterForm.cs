/*
 * Form bound to MilitaryChooseCharacterFormContext that reports FormType.ChooseCharacterForm; the
 * rest comes from Form.
 */
using Assets.Mobile.ViewModel.Military.Forms.ChooseHeroForm;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryChooseCharacterForm : Form<MilitaryChooseCharacterFormContext>
    {
        public override FormType Type { get { return FormType.ChooseCharacterForm; } }
    }
}
