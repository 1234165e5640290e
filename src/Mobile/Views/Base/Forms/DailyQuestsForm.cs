/*
 * Form bound to DailyQuestsContext that only reports FormType.DailyQuestsForm; all other behaviour
 * is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.DailyQuests;

namespace Assets.Mobile.Views.Base.Forms
{
    public class DailyQuestsForm : Form<DailyQuestsContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.DailyQuestsForm; }
        }

        #endregion
    }
}
