/*
 * Support dialog row that initialises its rating context from the rating of its own post, passing
 * false as the second argument to RateContext.Init.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Faq;
using KayakoRestApi.Core.Tickets;

namespace Assets.Mobile.ViewModel.Military.Forms.Faq
{
    public class MilitarySupportDialogListItem : SupportDialogListItem
    {
        public MilitarySupportDialogListItem() : base()
        {
        }

        public override void InitRateContext()
        {
            RateContext.Init(Post.Rating, false);
        }
    }
}
