namespace Assets.Core.Views.Base
{
    using Dependencies.Locator;

    public static class AppView<TManager>
    {
        /// <summary>
        /// Resolved once for each TManager, when that closed generic type is initialized.
        /// </summary>
        public static readonly TManager Impl = Locator.Get<TManager>(typeof (AppView));
    }
}
