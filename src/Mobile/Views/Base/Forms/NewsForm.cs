/*
 * Form bound to NewsContext that only reports FormType.NewsForm; all other behaviour is inherited
 * from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.News;

namespace Assets.Mobile.Views.Base.Forms
{
    public class NewsForm : Form<NewsContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.NewsForm; }
        }

        #endregion
    }
}
