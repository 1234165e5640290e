/*
 * Form over MilitaryNewsContext; its Type property always returns FormType.NewsForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.NewsForm;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryNewsForm : Form<MilitaryNewsContext> {
        public override FormType Type { get { return FormType.NewsForm; } }
    }
}
