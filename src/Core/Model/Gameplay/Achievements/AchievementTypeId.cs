/*
 * Achievement kinds grouped by value: rating at 0 and 1, sectors and reinforcements at 2 and 3,
 * buildings 4 to 7, mining 8 to 11, technologies 12 and 13, troop training 14 to 19, and social,
 * clan, offer, treasure-box and cyborg counts from 20 upward.
 */
namespace Assets.Core.Model.Gameplay.Achievements
{
    /// <summary>
    /// Explicit, contiguous values from 0 to 31. The compiler accepts duplicate enum values, so
    /// check that a number is free before adding one.
    /// </summary>
    public enum AchievementTypeId
    {
        /// <summary>
        /// RatingTop10 = 0 is also what an unset AchievementTypeId holds.
        /// </summary>
        RatingTop10 = 0,
        RatingWin = 1,
        SectorsLiberation = 2,
        ReinforcementsSent = 3,
        FunctionalBuildings = 4,
        FunctionalBuildingsUpgrade = 5,
        DecorBuildings = 6,
        DefensiveBuildings = 7,
        ResourcesMining = 8,
        MoneyMining = 9,
        TitaniteMining = 10,
        UraniumMining = 11,
        TechnologiesLearning = 12,
        TechnologiesUpgrading = 13,
        InfantryTroopsTraining = 14,
        ArmouredTroopsTraining = 15,
        ArtilleryTroopsTraining = 16,
        AerospaceTroopsTraining = 17,
        AttackingTroopsTraining = 18,
        DefensiveTroopsTraining = 19,
        SuccessfulIntelligence = 20,
        InvitedFriends = 21,
        ClanMembers = 22,
        OwnOffersAccepted = 23,
        TitaniumTreasureBoxes = 24,
        UraniumTreasureBoxes = 25,
        MoneyTreasureBoxes = 26,
        CyborgsCreated = 27,
        InvitationSent = 28,
        FriendsRegistered = 29,
        FriendsReached15 = 30,
        /// <summary>
        /// SectorAttack = 31 is the highest value, so the next free value is 32.
        /// </summary>
        SectorAttack = 31,
    }
}
