/*
 * Internal form bound to FortificationInfoContext that reports FormType.FortificationInfoForm; the
 * rest comes from Form.
 */
using Assets.Mobile.ViewModel.Military.Forms.Emitters;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    internal class FortificationInfoForm : Form<FortificationInfoContext>
    {
        public override FormType Type { get { return FormType.FortificationInfoForm; } }
    }
}
