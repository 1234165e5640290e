/*
 * Message codes grouped mostly by tens: user 10, battle and troops 20s, resources 30, research
 * 40s, clan 50s, alliance 60s with raid at 70, weekly ratings 80s and diplomacy 90s. Single codes
 * and pairs follow from 100 to 220, and no member is 0.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum MessageTypeId
	{
		/// <summary>
		/// UserMessage = 10 is the lowest code, so 0 to 9 are free.
		/// </summary>
		UserMessage						= 10,
		
        BattleResult                    = 20,
        ReinforcmentArrived				= 21,
		TroopsSentBack					= 22,

		ResourcesArrived				= 30,

		TechnologyResearched			= 40,
		DrawingPartResearched			= 41,
		DrawingPartArrived				= 42,
		
		ClanInvited						= 50,
		ClanAccepted					= 51,
		ClanDeclined					= 52,
        ClanCancelled                   = 53,

		AllianceInvited					= 60,
		AllianceRequestAccepted			= 61,
		AllianceRequestDeclined			= 62,
		AllianceRemoved					= 63,
		AllianceRankChanged				= 64,
		AllianceAchievementCompleted	= 65,
        AllianceGlobalMessage           = 66,
        AllianceMemberAdded             = 67,
        AllianceMemberRankChanged       = 68,
        AllianceMemberDeleted           = 69,
        RaidLocationAdded               = 70,

		WeeklyRatingWinners				= 80,
        WeeklyLoyaltyWinners			= 81,

		/// <summary>
		/// Diplomatic codes 90 to 97 run offered, changed, cancelled, then the termination steps
		/// through 97.
		/// </summary>
		AllianceDiplomaticStateOffered              = 90,
		AllianceDiplomaticStateChanged              = 91,
		AllianceDiplomaticStateCancelled            = 92,
		AllianceDiplomaticStateTermination          = 93,
		AllianceDiplomaticStateTerminationCancelled = 94,
		AllianceDiplomaticStateTerminationConfirmed = 95,
		AllianceDiplomaticStateTerminated			= 96,
		AllianceDiplomaticEventStateTerminated		= 97,

		VipStatusSet					= 100,

		/// <summary>
		/// Codes 110, 120 and 121 break the tens pattern; ElderPlayerReturned follows PvPRating
		/// directly.
		/// </summary>
		GlobalMissionRating			= 110,
		PvPRating					= 120,

		ElderPlayerReturned			= 121,

		AllianceAcceptedHelpMessage		= 130,

		VipContinuationSucceded			= 131,
		VipContinuationFailed			= 132,

		ChatBan							= 133,

		TeleportationSucceeded			= 140,
		TeleportationFailed				= 141,
        TeleportationTargetHasMoved     = 142,
        TeleportationTargetIsInactive	= 143,

		TournamentFinish				= 150,

        DynamicMineResourcesArrived     = 160,
        DynamicMineTargetMineCantBeAttacked = 161,

        /// <summary>
        /// Alliance city codes are spread over 170 to 195 and 210 to 215; 173 to 179, 181 to 189
        /// and 191 to 194 are free.
        /// </summary>
        AllianceCityCreationResult      = 170,
        AllianceCityUpgradeStart        = 171,
        AllianceCityTechnologyUpgradeStart = 172,
        AllianceCityTeleportationResult= 180,
        AllianceCityBuyResourcesResult = 190,
        AllianceCityUnitsMoveBack = 195,

        AggressiveDepositRefund = 200,

        AllianceCitiesEnabled           = 210,
        AllianceCityDeleted             = 215,

        UserUnderNoviceProtection      = 220,
    }
}
