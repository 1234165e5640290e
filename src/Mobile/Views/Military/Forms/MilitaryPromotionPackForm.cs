/*
 * Pairs MilitaryPromotionPackFormContext with a form type: the Type property on this form always
 * returns the fixed value FormType.PromotionPackForm.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Forms.AgressivePacks;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryPromotionPackForm : Form<MilitaryPromotionPackFormContext>
    {
        public override FormType Type
        {
            get { return FormType.PromotionPackForm; }
        }
    }
}
