using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Faq;

namespace Assets.Mobile.Views.Base.Forms
{
    /// <summary>
    /// Single article view; reports FormType.FaqArticleForm and takes a FaqArticleFormContext.
    /// </summary>
    public class FaqArticleForm : Form<FaqArticleFormContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get
            {
                return FormType.FaqArticleForm;
            }
        }

        #endregion
    }
}
