/*
 * Form bound to CommandCenterContext that reports FormType.CommandCenter; all other behaviour is
 * inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;

namespace Assets.Mobile.Views.Base.Forms
{
    public class CommandCenterForm : Form<CommandCenterContext>
    {
        #region Form impl


        public override FormType Type
        {
            get { return FormType.CommandCenter; }
        }

        #endregion
    }
}
