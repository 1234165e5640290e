/*
 * Internal form view over SendResourcesContext; it only reports FormType.SendResourcesForm and
 * inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.SendResources;

namespace Assets.Mobile.Views.Base.Forms
{
    using ViewModel = Assets.Core.ViewModel;

    class SendResourcesForm : Form<SendResourcesContext>
    {
        public override ViewModel.FormType Type
        {
            get { return ViewModel.FormType.SendResourcesForm; }
        }
    }
}
