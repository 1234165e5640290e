/*
 * Declares a form bound to MilitaryTroopsSendingContext whose Type property always reports
 * FormType.TroopsSendingForm to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryTroopsSendingForm : Form<MilitaryTroopsSendingContext> {
        public override FormType Type { get { return FormType.TroopsSendingForm; } }
    }
}
