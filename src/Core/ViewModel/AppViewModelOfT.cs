namespace Assets.Core.ViewModel
{
    using Dependencies.Locator;

    public static class AppViewModel<TManager>
    {
        /// <summary>
        /// Resolved once for each TManager from what the locator initializers registered for
        /// AppViewModel.
        /// </summary>
        public static readonly TManager Impl = Locator.Get<TManager>(typeof (AppViewModel));
    }
}
