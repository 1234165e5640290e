namespace Assets.Core.Model.Common.Advertising.Enum
{
    /// <summary>
    /// Game milestones reported to the advertising services; AdvertisingManager's table says
    /// where each goes and how often.
    /// </summary>
    public enum EAdvertisingEvent
    {
        BecomeDepositor,
        CompleteTutorial,
        ConversationShow,
        DayOneRetention,
        DaySevenRetention,
        Deposit,
        FacebookGroupShow,
        FacebookLogin,
        FaqShow,
        FirstLoginFromAccount,
        FiveMinutsInGame,
        ForumShow,
        GameLaunch,
        InstagramShow,
        JoinOrCreateAlliance,
        LoginScreen,
        ProcessPaymentsShow,
        ReachesFifthLevel,
        ReachesTenthLevel,
        TwitterShow,
        WelcomeScreen,
    }
}
