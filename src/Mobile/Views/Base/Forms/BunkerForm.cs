/*
 * Form bound to BunkerContext that only reports FormType.BunkerForm; all other behaviour comes
 * from the generic Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;

namespace Assets.Mobile.Views.Base.Forms
{
    public class BunkerForm : Form<BunkerContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get
            {
                return FormType.BunkerForm;
            }
        }
        #endregion
    }
}
