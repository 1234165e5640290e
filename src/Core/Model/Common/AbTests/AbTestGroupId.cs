namespace Assets.Core.Model.Common.AbTests
{
    /// <summary>
    /// The A/B test groups the client knows. The server sends the ids of the user's groups at
    /// sign-in (SignInResultDto.AbTestGroupIds), so the values are the server's ids and are given
    /// explicitly.
    /// </summary>
    public enum AbTestGroupId
    {
        /// <summary>
        /// Global messages with the AbTest show mode are shown once a day instead of with every
        /// message.
        /// </summary>
        News = 1,

        /// <summary>
        /// The Elves-and-Unity variant of the start wizard and the character choice.
        /// </summary>
        ElvesUnityWizard = 2,

        /// <summary>
        /// The second set of background images of the aggressive packs (English only).
        /// </summary>
        NewAggressivePacksImages = 3,

        /// <summary>
        /// The battle of a report opens animated every time, not only the first time.
        /// </summary>
        ShowAnimatedBattleAlways = 4
    }
}
