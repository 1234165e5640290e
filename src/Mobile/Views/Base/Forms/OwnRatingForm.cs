/*
 * Form bound to OwnRatingContext that only reports FormType.OwnRatingForm; all other behaviour is
 * inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;

namespace Assets.Mobile.Views.Base.Forms
{
    public class OwnRatingForm : Form<OwnRatingContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.OwnRatingForm; }
        }

        #endregion
    }
}
