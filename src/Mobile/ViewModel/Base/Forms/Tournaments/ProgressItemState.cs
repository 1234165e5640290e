/*
 * Progress item state: Reached (0, the default) or Unreached.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public enum ProgressItemState
    {
        Reached,
        Unreached,
    }
}
