#region


#endregion

namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    /// <summary>
    /// Values run without gaps from 0 to 32, and RatingTop10 is the default. A new stat takes 33.
    /// None (-1) marks a completion without a stat.
    /// Blank lines only group related stats and play no part in the numbers.
    /// </summary>
    public enum StatsTypeId
    {             
        None = -1,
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
        CaravansSent = 28,
        DailyQuestCompleted = 29,

        AllianceDailyQuestCompleted = 30,
        VipDailyQuestCompleted = 31, 
        SuccessfulAttack=32
    }
}
