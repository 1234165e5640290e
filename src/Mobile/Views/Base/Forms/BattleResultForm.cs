/*
 * Form bound to BattleResultContext that only reports FormType.BattleResultForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.Views.Base.Forms
{
    public class BattleResultForm : Form<BattleResultContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.BattleResultForm; }
        }

        #endregion
    }
}
