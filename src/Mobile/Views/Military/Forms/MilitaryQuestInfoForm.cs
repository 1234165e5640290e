/*
 * Declares a form bound to MilitaryQuestInfoContext whose Type property always reports
 * FormType.QuestInfoForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Quests;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryQuestInfoForm : Form<MilitaryQuestInfoContext> {
        public override FormType Type { get { return FormType.QuestInfoForm; } }
    }
}
