namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
    /// <summary>
    /// The background a trophy item is drawn on (TrophyItemRegularContext.BackgroundTypeId): a
    /// received item by default, gold for the session loyalty rewards. Values count up from 0.
    /// </summary>
    public enum UserItemsBackgroundType
    {
        ReceivedItem,
        Gold
    }
}
