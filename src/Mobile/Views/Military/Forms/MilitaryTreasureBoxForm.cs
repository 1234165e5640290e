/*
 * Binds the treasure box form type to a view whose context is MilitaryTreasureBoxContext.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Forms.TreasureBoxFrom;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryTreasureBoxForm : Form<MilitaryTreasureBoxContext>
    {
        public override FormType Type
        {
            get { return FormType.TreasureBoxForm; }
        }
    }
}
