/*
 * Identifies each notification kind by a fixed number and, through LocKey, names the localization
 * key for its text. Values fall into bands: 0 to 21, a lone 30, 100 to 123, 200 and 201, and 300
 * to 304. No member holds the numbers between bands, so a new kind can take an unused value. The
 * enum is Serializable, and renumbering a member would change what a stored or sent number means.
 */
#region

using System;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Utils.Attributes;
using JetBrains.Annotations;

#endregion

namespace Assets.Core.Model.Gameplay.Misc {
    [Serializable, MustBeLocalized]
    public enum NotificationTypeId {
        /// <summary>
        /// Other is 0, so an unset value reads as Other, and its key is NOTIFICATION_NONE rather
        /// than one built from the member name.
        /// </summary>
        [LocKey("NOTIFICATION_NONE")]
        Other = 0,
        [LocKey("NOTIFICATION_SECTOR_RECON_SUCCESSFUL")]
        SectorReconSuccessful = 1,
        [LocKey("NOTIFICATION_SECTOR_RAID_SUCCESSFUL")]
        SectorRaidSuccessful = 2,
        [LocKey("NOTIFICATION_ENEMY_IS_COMING")]
        EnemyIsComing = 3,
        [LocKey("NOTIFICATION_REINFORCEMENT_ARRIVED")]
        ReinforcementArrived = 4,
        /// <summary>
        /// Unlike the other keys in this band, this key ends in _TITLE.
        /// </summary>
        [LocKey("NOTIFICATION_SOMEONE_HAS_SENT_HIS_CARAVANS_TO_YOU_TITLE")]
        SomeoneHasSentHisCaravansToYou = 5,
        [LocKey("NOTIFICATION_MESSAGE_RECEIVED")]
        MessageReceived = 6,
        [LocKey("NOTIFICATION_YOU_HAVE_BEEN_ACCEPTED_TO_THE_ALLIANCE")]
        YouHaveBeenAcceptedToTheAlliance = 7,
        [LocKey("NOTIFICATION_YOU_HAVE_BEEN_REMOVED_FROM_ALLIANCE")]
        YouHaveBeenRemovedFromAlliance = 8,
        [LocKey("NOTIFICATION_DRAGONS_ARRIVED")]
        DragonsArrived = 9,
        [LocKey("NOTIFICATION_ALLIANCE_MEMBER_ADDED")]
        AllianceMemberAdded = 10,
        [LocKey("NOTIFICATION_ALLIANCE_MEMBER_RANK_CHANGED")] 
        AllianceMemberRankChanged = 11,
        [LocKey("NOTIFICATION_ALLIANCE_ACHIEVEMENT_COMPLETED")] 
        AllianceAchievementCompleted = 12,
        [LocKey("NOTIFICATION_TOWER_RECON_SUCESSFUL")] 
        TowerReconSucessful = 13, 
        [LocKey("NOTIFICATION_TOWER_ATTACK_REPULSED")] 
        TowerAttackRepulsed = 14,
        [LocKey("NOTIFICATION_TOWER_ATTACK_SUCESSFUL")]
        TowerAttackSucessful = 15,
        [LocKey("NOTIFICAITON_FRIEND_ACCEPT_GAME_INVITATION")] 
        FriendAcceptGameIvitation = 16,
        [LocKey("NOTIFICATION_FRIEND_SEND_YOU_GIFT")] 
        FriendSendYouGift = 17,
        [LocKey("NOTIFICATION_ALLIANCE_MISSION_STARTED")] 
        AllianceMissionStarted = 18,
        /// <summary>
        /// The member is named for an alliance mission, but its text is looked up under the
        /// alliance achievement key NOTIFICATION_ALLIANCE_ACHIEVEMENT_NEW_STEP.
        /// </summary>
        [LocKey("NOTIFICATION_ALLIANCE_ACHIEVEMENT_NEW_STEP")]
        AllianceMissionNewStep = 19,
        [LocKey("NOTIFICATION_TROOPS_ARRIVED_TO_SECTOR")]
        TroopsArrivedToSector = 20,
        [LocKey("NOTIFICATION_BONUS_WILL_EXPIRE_IN_5_HOURS")]
        BonusWillExpireIn5Hours = 21,
        
        /// <summary>
        /// DragonHitsEnabled stands alone at 30 and is the only member here whose LocKey gets a
        /// second argument, true.
        /// </summary>
        [LocKey("NOTIFICATION_DRAGON_HITS_ENABLED", true)] 
        DragonHitsEnabled = 30,

        /// <summary>
        /// The band from 100 holds completions and expiries of the player's own timers and items,
        /// running without gaps up to BuildingAvailable at 123.
        /// </summary>
        [LocKey("NOTIFICATION_BUILDING_FINISHED")]
        BuildingFinished = 100,
        [LocKey("NOTIFICATION_RESEARCH_FINISHED")]
        ResearchFinished = 101,
        [LocKey("NOTIFICATION_SKILL_FINISHED")]
        SkillFinished = 102,
        [LocKey("NOTIFICATION_TROOPS_FINISHED")]
        TroopsFinished = 103,
        [LocKey("NOTIFICATION_DAILY_QUEST_FINISHED")]
        DailyQuestFinished = 104,
        [LocKey("NOTIFICATION_RESOURCES_CONVERSION_FINISHED")]
        ResourcesConversionFinished = 105,
        [LocKey("NOTIFICATION_ROBBERY_AVAILABLE")]
        RobberyAvailable = 106,
        [LocKey("NOTIFICATION_DAILY_QUESTS_REFRESH")]
        DailyQuestsRefresh = 107,
        [LocKey("NOTIFICATION_AGGRESSIVE_PACK_EXPIRED")]
        AggressivePackExpired = 108,
        [LocKey("NOTIFICATION_LOYALTY_PROGRAM_EXPIRED")]
        LoyaltyProgramExpired = 109,
        /// <summary>
        /// AddedNewRaidLocations takes its text from the NOTIFICATION_NEW_MINES key.
        /// </summary>
        [LocKey("NOTIFICATION_NEW_MINES")]
        AddedNewRaidLocations = 110,
        [LocKey("NOTIFICATION_UNIT_ARRIVED")]
        UnitArrived = 111,
        [LocKey("NOTIFICATION_CARAVANS_CAME_TO_RECIPIENT")]
        CaravansCameToRecipient = 112,
        [LocKey("NOTIFICATION_UNIT_RETURNED")]
        UnitReturned = 113,
        [LocKey("NOTIFICATION_CHEST_AWARD")]
        AvailableChestAward = 114,
        [LocKey("NOTIFICATION_GIFTS_AVAILABLE")]
        GiftsAvailable = 115,
        /// <summary>
        /// ResourceConsumptionBoostExpired (116) and ResourceBoostExpired (117) pass the same key,
        /// so they show the same text while staying separate values.
        /// </summary>
        [LocKey("NOTIFICATION_RESOURCE_CONSUMPTION_BOOST_EXPIRED")]
        ResourceConsumptionBoostExpired = 116,
        [LocKey("NOTIFICATION_RESOURCE_CONSUMPTION_BOOST_EXPIRED")]
        ResourceBoostExpired = 117,
        [LocKey("NOTIFICATION_USER_EFFECT_EXPIRED")]
        UserEffectExpired = 118,
        [LocKey("NOTIFICATION_INVENTORY_ITEM_POWDERED")]
        InventoryItemPowdered = 119,
        [LocKey("NOTIFICATION_INVENTORY_ITEM_UPGRADED")]
        InventoryItemUpgraded = 120,
        [LocKey("NOTIFICATION_DRAGON_EXPIRED")]
        DragonExpired = 121,
        [LocKey("NOTIFICATION_ABILITY_FINISHED")]
        AbilityFinished = 122,
        [LocKey("NOTIFICATION_BUILDING_AVAILABLE")]
        BuildingAvailable = 123,

        /// <summary>
        /// The 200 band holds only NoviceProtection and Virality.
        /// </summary>
        [LocKey("NOTIFICATION_NOVICE_PROTECTION")]
        NoviceProtection = 200,
        [LocKey("NOTIFICATION_VIRALITY_REMINDER")]
        Virality = 201,

        /// <summary>
        /// The 300 band covers tournaments and global events, from TournamentStarted 300 to
        /// GlobalEventExpiring 304.
        /// </summary>
        [LocKey("NOTIFICATION_TOURNAMENT_STARTED")]
        TournamentStarted = 300,
        [LocKey("NOTIFICATION_MULTIPLIER_ACTIVATED")]
        MultiplierActivated = 301,
        [LocKey("NOTIFICATION_TOURNAMENT_CLOSED")]
        TournamentClosed = 302,
        [LocKey("NOTIFICATION_EVENT_STARTED")]
        GlobalEventStarted = 303,
        /// <summary>
        /// GlobalEventExpiring takes its text from the NOTIFICATION_EVENT_EXPIRED key.
        /// </summary>
        [LocKey("NOTIFICATION_EVENT_EXPIRED")]
        GlobalEventExpiring = 304
    }
}
