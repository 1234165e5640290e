using Assets.Mobile.ViewModel.Stormfall.Forms.MailForm;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Stormfall.Forms
{
    /// <summary>
    /// Stormfall mail form, registered under the mail form type.
    /// </summary>
    public class StormfallMailForm : Form<StormfallMailContext>
    {
        public override FormType Type
        {
            get { return FormType.MailForm; }
        }
    }
}
