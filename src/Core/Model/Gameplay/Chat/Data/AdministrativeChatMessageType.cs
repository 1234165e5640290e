/*
 * Chat message codes in bands: war, enemy and challenge outcomes at 1 to 7; tower events at 10 to
 * 12; alliance achievement, rating, mine, user, ban and loyalty notices at 20 and at 30 to 37; and
 * tournament flag and effect events at 100 to 102. No member is 0, and 8, 9, 13 to 19, 21 to 29
 * and 38 to 99 are free.
 */
namespace Assets.Core.Model.Gameplay.Chat.Data
{
	public enum AdministrativeChatMessageType
    {
        EnemyRequestAccepted = 1,
        WarRequestAccepted = 2,
        WarRequestDeclined = 3,
        WarCanceled = 4,
        ChallengeRequestAccepted = 5,
        ChallengeRequestDeclined = 6,
        ChallengeFinished = 7,
        
        TowerOccuppied = 10,
        TowerUpgraded = 11,
        TowerSlotsAvailable = 12,

        AllianceAchivementReceived	= 20,
        WeeklyRatingUpdated			= 30,
        ResourceMinesAdded			= 31,
        ArtifactMinesAdded			= 32,

        UserMessage		= 33,
        TowersAdded		= 34,
        PvpRatingWinner = 35,
        ChatBan			= 36,
        LoyaltySpecialDayAchieved = 37,

        AllianceTournamentFlagReturned = 100,
        AllianceTournamentEffectApplied = 101,
        AllianceTournamentEffectSent = 102
    }
}
