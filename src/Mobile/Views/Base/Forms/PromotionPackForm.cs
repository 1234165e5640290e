using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.PromotionPacks;

namespace Assets.Mobile.Views.Base.Forms
{
    /// <summary>
    /// Form bound to PromotionPackFormContext, registered under its FormType.
    /// </summary>
    public class PromotionPackForm : Form<PromotionPackFormContext>
    {
        public override Core.ViewModel.FormType Type
        {
            get { return Core.ViewModel.FormType.PromotionPackForm; }
        }
    }
}
