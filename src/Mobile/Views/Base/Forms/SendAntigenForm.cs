/*
 * Form view over SendAntigenContext; it only reports FormType.SendAntigenForm and inherits
 * everything else from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;

namespace Assets.Mobile.Views.Base.Forms
{
    using ViewModel = Assets.Core.ViewModel;

    public class SendAntigenForm : Form<SendAntigenContext>
    {
        public override ViewModel.FormType Type { get { return ViewModel.FormType.SendAntigenForm; } }
    }
}
