namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// The error dialog of the intro screens: the same state and buttons as ErrorPopupContext.
    /// </summary>
    public class ErrorIntroPopupContext : ErrorPopupContext
    {
    }
}
