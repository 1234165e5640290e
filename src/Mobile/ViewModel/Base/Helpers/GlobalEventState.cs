/*
 * Global event phases: Teaser (0), Active and Finished.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum GlobalEventState
    {
        Teaser, Active, Finished
    }
}
