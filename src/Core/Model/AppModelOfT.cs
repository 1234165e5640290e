namespace Assets.Core.Model
{
    using Dependencies.Locator;

    public static class AppModel<TManager>
    {
        /// <summary>
        /// Resolved once for each TManager from what the locator initializers registered for
        /// AppModel.
        /// </summary>
        public static readonly TManager Impl = Locator.Get<TManager>(typeof (AppModel));
    }
}
