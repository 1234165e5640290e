/*
 * Form bound to MilitaryBattleResultContext that reports FormType.BattleResultForm; everything
 * else comes from the Form base.
 */
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Military.Forms.MailForm;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryBattleResultForm : Form<MilitaryBattleResultContext>
    {
        public override FormType Type { get { return FormType.BattleResultForm; } }
    }
}
