/*
 * Form bound to ClanBonusesFormContext that only reports FormType.ClanBonusesForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.ClanBonusesForm;

namespace Assets.Mobile.Views.Base.Forms
{
    public class ClanBonusesForm : Form<ClanBonusesFormContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.ClanBonusesForm; }
        }
        #endregion
    }
}
