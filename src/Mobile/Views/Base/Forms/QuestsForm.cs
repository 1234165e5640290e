/*
 * Quests form view over QuestsContext; it only reports FormType.QuestsForm and inherits all other
 * behaviour from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Quests;

namespace Assets.Mobile.Views.Base.Forms
{
    using ViewModel = Assets.Core.ViewModel;

    public class QuestsForm : Form<QuestsContext>
    {
        public override ViewModel.FormType Type
        {
            get { return ViewModel.FormType.QuestsForm; }
        }
    }
}
