namespace Assets.Core.ViewModel
{
    /// <summary>
    /// Raised by AppViewModel.Init once the view has been joined to the view model.
    /// </summary>
    public class GlobalEventAppViewModelInit
    {
    }
}
