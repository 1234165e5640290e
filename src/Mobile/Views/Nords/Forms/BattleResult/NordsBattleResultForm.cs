/*
 * Form view bound to NordsBattleResultContext whose Type property reports
 * FormType.BattleResultForm for this context.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Nords.Forms.BattleResultForm;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Forms.BattleResult
{
    class NordsBattleResultForm : Form<NordsBattleResultContext>
    {
        public override FormType Type
        {
            get { return FormType.BattleResultForm; }
        }
    }
}
