/*
 * Variant row that initialises the stars with the post's rating and false, instead of 5 and true.
 */
using KayakoRestApi.Core.Tickets;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
  public class SupportDialogMilitaryListItem : SupportDialogListItem
  {
    public override void InitRateContext()
    {
      this.RateContext.Init(Post.Rating, false);
    }
  }
}
