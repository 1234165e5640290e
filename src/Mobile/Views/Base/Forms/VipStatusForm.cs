/*
 * VIP status form over VipStatusContext; it only reports FormType.VipStatusForm and inherits
 * everything else from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.VipStatus;

namespace Assets.Mobile.Views.Base.Forms
{
    using ViewModel = Assets.Core.ViewModel;

    public class VipStatusForm : Form<VipStatusContext>
    {
        public override ViewModel.FormType Type { get { return ViewModel.FormType.VipStatusForm; } }
    }
}
