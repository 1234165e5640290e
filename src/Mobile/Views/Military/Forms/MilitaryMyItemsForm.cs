/*
 * Form over MilitaryMyItemsContext, internal to its assembly, whose Type always returns
 * FormType.MyItemsForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.MyItems;

namespace Assets.Mobile.Views.Military.Forms {
    class MilitaryMyItemsForm : Form<MilitaryMyItemsContext> {
        public override FormType Type { get { return FormType.MyItemsForm; } }
    }
}
