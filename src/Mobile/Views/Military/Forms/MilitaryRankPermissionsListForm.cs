/*
 * Declares a form bound to MilitaryRankPermissionsListContext whose Type property always reports
 * FormType.RankPermissionsListForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.RankPermissions;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryRankPermissionsListForm : Form<MilitaryRankPermissionsListContext> {
        public override FormType Type { get { return FormType.RankPermissionsListForm; } }
    }
}
