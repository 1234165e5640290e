namespace Assets.Mobile.ViewModel.Base.Popups
{
    public enum MissingResourcesMode
    {
        /// <summary>
        /// VariaResourcesInfo is 0 and therefore the default mode of this type.
        /// </summary>
        VariaResourcesInfo,
        ResourcesPacksOffers,
        /// <summary>
        /// The missing resources popup with the short variant of its text.
        /// </summary>
        ShortenedInfo
    }
}
