/*
 * Technology ids from 1050 to 1115, plus TechIdHospitalHealingLimitQueue at 1216. Members are
 * grouped rather than sorted by number; for example, Scorpio 1078 sits next to
 * MotorizedInfantryFactory 1062. The values 1064, 1067, 1077 and 1107 are unused, and no member is
 * 0, so default(TechnologyTypeId) matches none.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes
{
    public enum TechnologyTypeId : int
    {
        CommandCenter = 1050,
        Parade = 1051,
        TradeGate = 1052,
        TransportService = 1053,
        ChamberOfCommerce = 1054,
        FinancialCorporation = 1055,
        MetallurgicalComplex = 1056,
        UraniumPreparationFactory = 1057,
        Barracks = 1058,
        CyberDog = 1059,
        Quarters = 1060,
        Fury = 1061,
        MotorizedInfantryFactory = 1062,
        Scorpio = 1078,
        ArmouredUnitsFactory = 1063,
        Elephant = 1079,
        ArtillerySystemsCenter = 1065,
        Vulcano = 1068,
        ArtillerySystemsCenterAdv = 1066,
        Mars = 1069,
        /// <summary>
        /// EmbrasureSystems levels 1 to 4 are consecutive at 1072 to 1075, while levels 5 and 6
        /// take 1089 and 1100.
        /// </summary>
        EmbrasureSystems = 1072,
        EmbrasureSystems2 = 1073,
        EmbrasureSystems3 = 1074,
        EmbrasureSystems4 = 1075,
        EmbrasureSystems5 = 1089,
        EmbrasureSystems6 = 1100,
        Airbase = 1076,
        AerospaceComplex = 1070,
        PhotonCesar = 1071,
        Nike = 1080,
        /// <summary>
        /// The four DefensiveTroops levels and the four SpecialForcesTroops levels run in order
        /// from 1081 to 1088.
        /// </summary>
        DefensiveTroops1 = 1081,
        DefensiveTroops2 = 1082,
        DefensiveTroops3 = 1083,
        DefensiveTroops4 = 1084,
        SpecialForcesTroops1 = 1085,
        SpecialForcesTroops2 = 1086,
        SpecialForcesTroops3 = 1087,
        SpecialForcesTroops4 = 1088,
        /// <summary>
        /// IncubatorTroops take 1090 to 1093 and EarlyIncubatorTroops take 1094 to 1097, so level n
        /// sits at the group base plus n - 1.
        /// </summary>
        IncubatorTroops1 = 1090,
        IncubatorTroops2 = 1091,
        IncubatorTroops3 = 1092,
        IncubatorTroops4 = 1093,
        EarlyIncubatorTroops1 = 1094,
        EarlyIncubatorTroops2 = 1095,
        EarlyIncubatorTroops3 = 1096,
        EarlyIncubatorTroops4 = 1097,
        NumberOfArmies = 1098,
        ArmySize = 1099,
        TechIdDynamicMinesMiningSpeed = 1101,
        CreditsProduction = 1102,
        UraniumProduction = 1103,
        TitaniumProduction = 1104,
        
        DailyQuestsResources = 1105,
        DailyQuestsGemDropRate = 1106,

        /// <summary>
        /// Breaking-time techs 1108 to 1111 and dust-bonus techs 1112 to 1115 share the order
        /// infantry, armored, artillery, air.
        /// </summary>
        HeroItemsBreakingTimeInfantry = 1108,
        HeroItemsBreakingTimeArmored = 1109,
        HeroItemsBreakingTimeArtillery = 1110,
        HeroItemsBreakingTimeAir = 1111,
        HeroItemsDustBonusInfantry = 1112,
        HeroItemsDustBonusArmored = 1113,
        HeroItemsDustBonusArtillery = 1114,
        HeroItemsDustBonusAir = 1115,

        TechIdHospitalHealingLimitQueue = 1216
	}
}
