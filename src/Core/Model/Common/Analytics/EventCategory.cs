namespace Assets.Core.Model.Common.Analytics
{
    /// <summary>
    /// Analytics category of a game command; its name is sent as the event category. Commands of
    /// category None (0, the default) are not reported.
    /// </summary>
    public enum EventCategory
    {
        None,
        Alliance,
        Bank,
        Buildings,
        Gems,
        Hospital,
        Locations,
        Profile,
        Quests,
        Rate,
        Settings,
        Shop,
        Skills,
        Units,
    }
}
