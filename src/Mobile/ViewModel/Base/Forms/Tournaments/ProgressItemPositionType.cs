/*
 * Position of a progress item: First (0), Middle or Last.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public enum ProgressItemPositionType
    {
        First,
        Middle,
        Last,
    }
}
