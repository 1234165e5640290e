/*
 * Form over MilitaryQuestsContext; its Type property always returns FormType.QuestsForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Quests;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryQuestsForm : Form<MilitaryQuestsContext> {
        public override FormType Type { get { return FormType.QuestsForm; } }
    }
}
