/*
 * Form bound to AllianceBroadcastMessageContext whose sole override reports
 * FormType.AllianceBroadcastMessageForm; everything else comes from the generic Form base class.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceBroadcastMessage;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceBroadcastMessageForm : Form<AllianceBroadcastMessageContext>
    {
        #region Form implementation

        #region Public properties

        public override FormType Type
        {
            get { return FormType.AllianceBroadcastMessageForm; }
        }

        #endregion

        #endregion
    }
}
