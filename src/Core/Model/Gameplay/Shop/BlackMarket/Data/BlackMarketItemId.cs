/*
 * Numeric ids for black market items, grouped into value bands by purpose: boosts in the 200s and
 * 300s, gems in the 400s, VIP in the 500s and 600s, then movement, slot, rename and gold items,
 * resource packs from 2010, keys, mission and upgrade packs, chests from 9000, and user effects
 * above 10000. Most members carry a BlackMarketKind attribute whose named flags and numbers
 * classify the item. Members without it, such as the VIP activators and the user effects, get no
 * classification here. Every value is explicit, and declaration order departs from value order in
 * places, so members must be matched by number, not position.
 */
#region

using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Utils.Attributes;

#endregion

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public enum BlackMarketItemId
    {                            
        /// <summary>
        /// The six members at 200 to 205 all carry the same single flag, so the attribute does not
        /// separate the Free ones from the others.
        /// </summary>
        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostU25Free = 200,

        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostT25Free = 201,

        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostM25Free = 202,

        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostU25 = 203,

        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostT25 = 204,

        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostM25 = 205,

        /// <summary>
        /// 250 and 251 carry the same flag as 200 to 205 but sit in their own band.
        /// </summary>
        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostUTM25D1 = 250,

        [BlackMarketKind(UrantiteTitanMoneyBoost = true)]
        ResourceBoostUTM25D3 = 251,

        /// <summary>
        /// Timed boosts 300 to 310 set both GenericBoost and DynamicBuyTackable, while the Bonus
        /// variants from 311 set only GenericBoost.
        /// </summary>
        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost1Minute = 300,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost3Minutes = 301,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost5Minutes = 302,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost10Minutes = 303,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost15Minutes = 304,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost30Minutes = 305,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost1Hour = 306,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost4Hours = 307,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost8Hours = 308,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost12Hours = 309,

        [BlackMarketKind(GenericBoost = true, DynamicBuyTackable = true)]
        Boost1Day = 310,

        [BlackMarketKind(GenericBoost = true)]
        Boost5MinutesBonus = 311,

        [BlackMarketKind(GenericBoost = true)]
        Boost10MinutesBonus = 312,

        [BlackMarketKind(GenericBoost = true)]
        Boost15MinutesBonus = 313,

        [BlackMarketKind(GenericBoost = true)]
        Boost30MinutesBonus = 314,

        [BlackMarketKind(GenericBoost = true)]
        Boost1HourBonus = 315,

        [BlackMarketKind(GenericBoost = true)]
        Boost4HoursBonus = 316,

        [BlackMarketKind(GenericBoost = true)]
        Boost8HoursBonus = 317,

        /// <summary>
        /// The one-day bonus takes 318 and the twelve-hour bonus 319, so value order does not
        /// follow duration here.
        /// </summary>
        [BlackMarketKind(GenericBoost = true)]
        Boost1DayBonus = 318,

        [BlackMarketKind(GenericBoost = true)]
        Boost12HoursBonus = 319,

        #region Gem

        /// <summary>
        /// 400 is the only gem item with the Tevery6Hours flag, and it has no tier fields.
        /// </summary>
        [BlackMarketKind(Tevery6Hours = true)]
        Gem2ChestsLvl1 = 400,

        /// <summary>
        /// The tier flag and the numeric Tier are set separately. 401 and 402 match (Tier2 with 2,
        /// Tier3 with 3), but 403 sets Tier2 with Tier = 4 and 404 sets Tier3 with Tier = 5, so
        /// code reading the attribute gets different results depending on which field it uses.
        /// </summary>
        [BlackMarketKind(Tier2 = true, UseTierFromContext=true, Tier = 2)]
        Gem2ChestsLvl2 = 401,

        [BlackMarketKind(Tier3 = true, UseTierFromContext = true, Tier = 3)]
        Gem2ChestsLvl3  = 402,

        [BlackMarketKind(Tier2 = true, UseTierFromContext = true, Tier = 4)]
        Gem2ChestsLvl2To4 = 403,

        [BlackMarketKind(Tier3 = true, UseTierFromContext = true, Tier = 5)]
        Gem2ChestsLvl3To5 = 404,

        /// <summary>
        /// 405 to 407 set Tier1 and Bonus but neither UseTierFromContext nor a numeric Tier.
        /// </summary>
        [BlackMarketKind(Tier1 = true, Bonus = true)]
        Gem1ChestLvl1Bonus = 405,

        [BlackMarketKind(Tier1 = true, Bonus = true)]
        Gem2ChestsLvl1Bonus = 406,

        [BlackMarketKind(Tier1 = true, Bonus = true)]
        Gem2ChestsLvl1To3Bonus = 407,

        /// <summary>
        /// 408 to 411 match 401 to 404 with Bonus added, keeping the Tier numbers 2, 3, 4 and 5.
        /// </summary>
        [BlackMarketKind(Tier2 = true, Bonus = true, UseTierFromContext = true, Tier = 2)]
        Gem2ChestsLvl2Bonus = 408,

        [BlackMarketKind(Tier3 = true, Bonus = true, UseTierFromContext = true, Tier = 3)]
        Gem2ChestsLvl3Bonus = 409,

        [BlackMarketKind(Tier2 = true, Bonus = true, UseTierFromContext = true, Tier = 4)]
        Gem2ChestsLvl2To4Bonus = 410,

        [BlackMarketKind(Tier3 = true, Bonus = true, UseTierFromContext = true, Tier = 5)]
        Gem2ChestsLvl3To5Bonus = 411,

        /// <summary>
        /// Extractors 450 to 452 set only Tier1, and their counterparts 453 to 455 add Bonus.
        /// </summary>
        [BlackMarketKind(Tier1 = true)]
        GemExtractorLvl1To4 = 450,

        [BlackMarketKind(Tier1 = true)]
        GemExtractorLvl1To8 = 451,

        [BlackMarketKind(Tier1 = true)]
        GemExtractorLvl1To12 = 452,

        [BlackMarketKind(Tier1 = true, Bonus = true)]
        GemExtractorLvl1To4Bonus = 453,

        [BlackMarketKind(Tier1 = true, Bonus = true)]
        GemExtractorLvl1To8Bonus = 454,

        [BlackMarketKind(Tier1 = true, Bonus = true)]
        GemExtractorLvl1To12Bonus = 455,

        #endregion Gem 

        #region VIP

        /// <summary>
        /// VIP activators 500 to 521 carry no BlackMarketKind attribute. From 503 they come in
        /// threes of 2, 7 and 30 days for each level range in the names.
        /// </summary>
        VipActivator30MinutesBonus = 500,        

        VipActivator60MinutesBonus = 501,

        VipActivator1DayBonus = 502,

        VipActivator2DaysLvl0To3 = 503,
        VipActivator7DaysLvl0To3 = 504,
        VipActivator30DaysLvl0To3 = 505,

        VipActivator2DaysLvl4To6 = 506,
        VipActivator7DaysLvl4To6 = 507,
        VipActivator30DaysLvl4To6 = 508,

        VipActivator2DaysLvl7 = 509,
        VipActivator7DaysLvl7 = 510,
        VipActivator30DaysLvl7 = 511,

        VipActivator2DaysLvl8To9 = 512,
        VipActivator7DaysLvl8To9 = 513,
        VipActivator30DaysLvl8To9 = 514,

        VipActivator2DaysLvl10 = 515,
        VipActivator7DaysLvl10 = 516,
        VipActivator30DaysLvl10 = 517,

        /// <summary>
        /// 518 stands alone between the level bands and the bonus variants.
        /// </summary>
        VipActivator2DaysReturned = 518,

        /// <summary>
        /// The bonus variants 519 to 521 come after every level band rather than next to their base
        /// items, and 520 comes before 521 even though the day counts differ.
        /// </summary>
        VipActivator2DaysLvl0To3Bonus = 519,
        VipActivator7DaysLvl7Bonus = 520,
        VipActivator7DaysLvl0To3Bonus = 521,

        /// <summary>
        /// VIP point packs 601 to 607 are not in order of the amounts in their names; for example
        /// 605 is 40 and 607 is 20. Only 605 to 607 add VipOnly.
        /// </summary>
        [BlackMarketKind(VipBonusPoints = true)]
        VipPoints5 = 601,

        [BlackMarketKind(VipBonusPoints = true)]
        VipPoints75 = 602,

        [BlackMarketKind(VipBonusPoints = true)]
        VipPoints150 = 603,

        [BlackMarketKind(VipBonusPoints = true)]
        VipPoints600 = 604,

        [BlackMarketKind(VipBonusPoints = true, VipOnly = true)]
        VipPoints40 = 605,

        [BlackMarketKind(VipBonusPoints = true, VipOnly = true)]
        VipPoints100 = 606,

        [BlackMarketKind(VipBonusPoints = true, VipOnly = true)]
        VipPoints20 = 607,

        #endregion VIP

        #region MovementBoost

        /// <summary>
        /// All four movement boosts set only MovementBoost, so the attribute does not mark 702 and
        /// 703 as Bonus.
        /// </summary>
        [BlackMarketKind(MovementBoost = true)]
        MovementBoost075 = 700,

        [BlackMarketKind(MovementBoost = true)]
        MovementBoost05 = 701,

        [BlackMarketKind(MovementBoost = true)]
        MovementBoost075Bonus = 702,

        [BlackMarketKind(MovementBoost = true)]
        MovementBoost05Bonus = 703,

        #endregion MovementBoost

        #region Slot

        /// <summary>
        /// 800 is the only slot item.
        /// </summary>
        [BlackMarketKind(SlotBoost = true)]
        SlotActivator = 800,

        #endregion Slot

        #region Renames        

        /// <summary>
        /// Of the three Item entries, only the sector rename at 900 also sets Bonus.
        /// </summary>
        [BlackMarketKind(Item = true, Bonus = true)]
        ItemRenameSector = 900,

        [BlackMarketKind(Item = true)]
        ItemSetAvatar = 901,

        [BlackMarketKind(Item = true)]
        ItemSelectCharacter = 902,

        #endregion Renames

        #region Gold

        /// <summary>
        /// Gold packs 1000 to 1004 all set only GoldMoney; the amount is in the name, not the
        /// attribute.
        /// </summary>
        [BlackMarketKind(GoldMoney = true)]
        ResourceGoldMoney5 = 1000,

        [BlackMarketKind(GoldMoney = true)]
        ResourceGoldMoney10 = 1001,

        [BlackMarketKind(GoldMoney = true)]
        ResourceGoldMoney15 = 1002,

        [BlackMarketKind(GoldMoney = true)]
        ResourceGoldMoney20 = 1003,

        [BlackMarketKind(GoldMoney = true)]
        ResourceGoldMoney50 = 1004,

        #endregion Gold

        /// <summary>
        /// 1500 and 1600 both set ResetDailyQuestIsTacable.
        /// </summary>
        [BlackMarketKind(ResetDailyQuestIsTacable = true)]
        SkillPointsDiscard = 1500,

        [BlackMarketKind(ResetDailyQuestIsTacable = true)]
        ConstructionPoints = 1600,

        /// <summary>
        /// The two teleports at 1700 and 1701 carry no attribute.
        /// </summary>
        SectorTeleport = 1700,

        SectorTeleportRandom = 1701,

        #region Resource

        /// <summary>
        /// Resource packs come in three separate bands with the same flag pattern: 2010 to 2029,
        /// 2040 to 2059 and 2080 to 2099. In each band the 300 pack sets Resurrect with NoRank, the
        /// 400 pack sets Resurrect alone, the 1000 to 10000 packs set ResurrectMutation1 and the
        /// 20000 to 100000 packs set ResurrectMutation2.
        /// </summary>
        [BlackMarketKind(Resurrect = true, NoRank = true)]
        ResourceU300 = 2010,

        [BlackMarketKind(Resurrect = true)]
        ResourceU400 = 2011,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceU1000 = 2020,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceU2000 = 2021,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceU3000 = 2022,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceU5000 = 2023,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceU8000 = 2024,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceU10000 = 2025,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceU20000 = 2026,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceU30000 = 2027,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceU50000 = 2028,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceU100000 = 2029,

        /// <summary>
        /// This band repeats the pattern above 30 values higher, so ResourceU300 at 2010 matches
        /// ResourceT300 at 2040.
        /// </summary>
        [BlackMarketKind(Resurrect = true, NoRank = true)]
        ResourceT300 = 2040,

        [BlackMarketKind(Resurrect = true)]
        ResourceT400 = 2041,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceT1000 = 2050,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceT2000 = 2051,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceT3000 = 2052,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceT5000 = 2053,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceT8000 = 2054,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceT10000 = 2055,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceT20000 = 2056,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceT30000 = 2057,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceT50000 = 2058,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceT100000 = 2059,

        /// <summary>
        /// This band repeats the pattern from 2080, 70 values above the first band.
        /// </summary>
        [BlackMarketKind(Resurrect = true, NoRank = true)]
        ResourceM300 = 2080,

        [BlackMarketKind(Resurrect = true)]
        ResourceM400 = 2081,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceM1000 = 2090,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceM2000 = 2091,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceM3000 = 2092,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceM5000 = 2093,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceM8000 = 2094,

        [BlackMarketKind(ResurrectMutation1 = true)]
        ResourceM10000 = 2095,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceM20000 = 2096,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceM30000 = 2097,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceM50000 = 2098,

        [BlackMarketKind(ResurrectMutation2 = true)]
        ResourceM100000 = 2099,

        /// <summary>
        /// 2150 is the only item with ResurrectDrawing.
        /// </summary>
        [BlackMarketKind(ResurrectDrawing = true)]
        ResourceB1000 = 2150,

        /// <summary>
        /// 2250 to 2254 set ResurrectByI, and NumberOfUnits equals the number in each name: 1, 10,
        /// 100, 500 and 1000.
        /// </summary>
        [BlackMarketKind(ResurrectByI = true, NumberOfUnits = 1)]
        ResourceI1 = 2250,

        [BlackMarketKind(ResurrectByI = true, NumberOfUnits = 10)]
        ResourceI10 = 2251,

        [BlackMarketKind(ResurrectByI=true, NumberOfUnits = 100)]
        ResourceI100 = 2252,

        [BlackMarketKind(ResurrectByI = true, NumberOfUnits = 500)]
        ResourceI500 = 2253,

        [BlackMarketKind(ResurrectByI = true, NumberOfUnits = 1000)]
        ResourceI1000 = 2254,

        #endregion Resource

        /// <summary>
        /// Keys 2500 to 2511 set PackLevel and Tier to the tier in the name, but the rarity flag is
        /// not taken from the name. All three tier 1 keys set Rare, tier 2 Uncommon sets Common,
        /// all tier 3 keys set Common and all tier 4 keys set Magdalene.
        /// </summary>
        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 1, Tier = 1, Rare = true)]
        InventoryKeyUncommonTier1 = 2500,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 1, Tier = 1, Rare = true)]
        InventoryKeyRareTier1 = 2501,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 1, Tier = 1, Rare = true)]
        InventoryKeyEpicTier1 = 2502,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 2, Tier = 2, Common = true)]
        InventoryKeyUncommonTier2 = 2503,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 2, Tier = 2, Rare = true)]
        InventoryKeyRareTier2 = 2504,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 2, Tier = 2, Rare = true)]
        InventoryKeyEpicTier2 = 2505,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 3, Tier = 3, Common = true)]
        InventoryKeyUncommonTier3 = 2506,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 3, Tier = 3, Common = true)]
        InventoryKeyRareTier3 = 2507,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 3, Tier = 3, Common = true)]
        InventoryKeyEpicTier3 = 2508,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 4, Tier = 4, Magdalene = true)]
        InventoryKeyUncommonTier4 = 2509,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 4, Tier = 4, Magdalene = true)]
        InventoryKeyRareTier4 = 2510,

        [BlackMarketKind(KeyInventory = true, InventoryTierSystem = true, Bonus = true, PackLevel = 4, Tier = 4, Magdalene = true)]
        InventoryKeyEpicTier4 = 2511,

        /// <summary>
        /// Alliance mission packs: steps 1 to 3 use Tier 1 to 3, step 4 jumps to Tier 5, and the
        /// Expired pack at 2604 uses Tier 2 with Epic.
        /// </summary>
        [BlackMarketKind(AllianceMission = true, Tier = 1, Common = true)]
        StaticBonusPackAllianceMissionStep1 = 2600,

        [BlackMarketKind(AllianceMission = true, Tier = 2, Rare = true)]
        StaticBonusPackAllianceMissionStep2 = 2601,

        [BlackMarketKind(AllianceMission = true, Tier = 3, Magdalene = true)]
        StaticBonusPackAllianceMissionStep3 = 2602,

        [BlackMarketKind(AllianceMission = true, Tier = 5, Magdalene = true)]
        StaticBonusPackAllianceMissionStep4 = 2603,

        [BlackMarketKind(AllianceMission = true, Tier = 2, Epic = true)]
        StaticBonusPackAllianceMissionExpired = 2604,

        /// <summary>
        /// Building upgrade packs 2700 to 2703 and the two technology bands at 2800 and 2900 all
        /// set NeedBuyPack, and each band ends its names with Pack1, Pack10, Pack100 and Pack500.
        /// </summary>
        [BlackMarketKind(ItemUpgradeBuilding = true, NeedBuyPack = true)]
        ItemUpgradeBuildingPack1 = 2700,

        [BlackMarketKind(ItemUpgradeBuilding = true, NeedBuyPack = true)]
        ItemUpgradeBuildingPack10 = 2701,

        [BlackMarketKind(ItemUpgradeBuilding = true, NeedBuyPack = true)]
        ItemUpgradeBuildingPack100 = 2702,

        [BlackMarketKind(ItemUpgradeBuilding = true, NeedBuyPack = true)]
        ItemUpgradeBuildingPack500 = 2703,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology1Pack1 = 2800,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology1Pack10 = 2801,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology1Pack100 = 2802,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology1Pack500 = 2803,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology2Pack1 = 2900,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology2Pack10 = 2901,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology2Pack100 = 2902,

        [BlackMarketKind(ItemUpgradeTechnologies = true, NeedBuyPack = true)]
        ItemUpgradeTechnology2Pack500 = 2903,

        /// <summary>
        /// Additional unit items 7000 to 7005 all set only AdditionalUnit, and the durations appear
        /// only in the names.
        /// </summary>
        [BlackMarketKind(AdditionalUnit = true)]
        AdditionalConstructionWorker = 7000,

        [BlackMarketKind(AdditionalUnit = true)]
        AdditionalResearcher1C3D = 7001,

        [BlackMarketKind(AdditionalUnit = true)]
        AdditionalInventoryDestroyer1C3D = 7002, 

        [BlackMarketKind(AdditionalUnit = true)]
        AdditionalResearcher1C7D = 7003, 

        [BlackMarketKind(AdditionalUnit = true)]
        AdditionalInventoryDestroyer1C7D = 7004,

        [BlackMarketKind(AdditionalUnit = true)]
        AdditionalConstructionWorker2D = 7005,

        /// <summary>
        /// Chests advance by 10 per tier: tier N starts at 9000 + 10 × (N − 1), and the rarity adds
        /// 0, 1 or 2. For example, tier 3 Rare is 9020 + 1 = 9021. Uncommon chests set the Common
        /// flag, and all tier 4 chests set Magdalene.
        /// </summary>
        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 1, Common = true)]
        InventoryChestTier1Uncommon = 9000,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 1, Rare = true)]
        InventoryChestTier1Rare = 9001,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 1, Epic = true)]
        InventoryChestTier1Epic = 9002,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 2, Common = true)]
        InventoryChestTier2Uncommon = 9010,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 2, Rare = true)]
        InventoryChestTier2Rare = 9011,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 2, Epic = true)]
        InventoryChestTier2Epic = 9012,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 3, Common = true)]
        InventoryChestTier3Uncommon = 9020,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 3, Rare = true)]
        InventoryChestTier3Rare = 9021,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 3, Epic = true)]
        InventoryChestTier3Epic = 9022,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 4, Magdalene = true)]
        InventoryChestTier4Uncommon = 9030,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 4, Magdalene = true)]
        InventoryChestTier4Rare = 9031,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 4, Magdalene = true)]
        InventoryChestTier4Epic = 9032,

        /// <summary>
        /// ExpenseReduceRate holds the percent as an integer: 25 for 8000 and 8001, 50 for 8050 and
        /// 8051. These are declared after the 9000 chests although their values are lower.
        /// </summary>
        [BlackMarketKind(ExpenseReduce = true, ExpenseReduceRate = 25)]
        Boost1DayMoneyConsumption25 = 8000,

        [BlackMarketKind(ExpenseReduce = true, ExpenseReduceRate = 25)]
        Boost3DayMoneyConsumption25 = 8001,

        [BlackMarketKind(ExpenseReduce = true, ExpenseReduceRate = 50)]
        Boost1DayMoneyConsumption50 = 8050,

        [BlackMarketKind(ExpenseReduce = true, ExpenseReduceRate = 50)]
        Boost3DayMoneyConsumption50 = 8051,

        /// <summary>
        /// CancelUnit at 10000 carries no attribute.
        /// </summary>
        CancelUnit = 10000,

        /// <summary>
        /// 10001 is the only member with ResetReconTimer.
        /// </summary>
        [BlackMarketKind(ResetReconTimer = true)]
        HiddenRecon = 10001,

        /// <summary>
        /// The four daily quest reset items set RestDailyQuest. ResetDailyQuestVip takes 10054,
        /// apart from the other three at 10002 to 10004.
        /// </summary>
        [BlackMarketKind(RestDailyQuest = true)]
        ResetDailyQuestSingle = 10002, 

        [BlackMarketKind(RestDailyQuest = true)]
        ResetDailyQuestAlliance = 10003, 

        [BlackMarketKind(RestDailyQuest = true)]
        ResetDailyQuestVip = 10054,

        [BlackMarketKind(RestDailyQuest = true)]
        ResetDailyQuestVipBlack = 10004,

        /// <summary>
        /// 10020 carries no attribute.
        /// </summary>
        AdditionalRaidLocation5A5D = 10020,

        /// <summary>
        /// The user effect items at 10055 and from 11000 to 11616 carry no attribute. Most come as
        /// a plain member and a Black member on consecutive values, such as 11100 and 11101.
        /// </summary>
        EffectUserAutoMoveTroopsBunker4H = 10055,
        EffectUserAutoMoveTroopsBunker4HBlack = 11000,
        EffectUserAutoMoveTroopsBunker8H = 11001,

        EffectUserFullProtection8H = 11100,
        EffectUserFullProtection8HBlack = 11101,
        EffectUserFullProtection1D = 11102,
        EffectUserFullProtection1DBlack = 11103,
        EffectUserFullProtection3D = 11104,
        EffectUserFullProtection3DBlack = 11105,
        EffectUserFullProtection5D = 11106,
        EffectUserFullProtection5DBlack = 11107,

        /// <summary>
        /// The intelligence protection items have no Black member for 3D, so 11112 ends the run.
        /// </summary>
        EffectUserProtectionIntelligence1D = 11110,
        EffectUserProtectionIntelligence1DBlack = 11111,
        EffectUserProtectionIntelligence3D = 11112,

        EffectUserAttackPowerBonus10P = 11507,
        EffectUserAttackPowerBonus10PBlack = 11508,
        EffectUserAttackPowerBonus20P = 11509,
        EffectUserAttackPowerBonus20PBlack = 11510,

        EffectUserDefensePowerBonus10P = 11511,
        EffectUserDefensePowerBonus10PBlack = 11512,
        EffectUserDefensePowerBonus20P = 11513,
        EffectUserDefensePowerBonus20PBlack = 11514,

        /// <summary>
        /// 11616 has no Black counterpart and stands apart from the 11500s.
        /// </summary>
        EffectUserAttackAndDefensePowerBonus50P7D = 11616,

        /// <summary>
        /// Bluelight packs 12000 to 12007 use InventoryGift like the 9000 chests but set Uncommon
        /// instead of Common. Tier 3 stops at Rare, with no Epic pack.
        /// </summary>
        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 1, Uncommon = true)]
        BluelightBonusPack1 = 12000,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 1, Rare = true)]
        BluelightBonusPack2 = 12001,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 1, Epic = true)]
        BluelightBonusPack3 = 12002,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 2, Uncommon = true)]
        BluelightBonusPack4 = 12003,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 2, Rare = true)]
        BluelightBonusPack5 = 12004,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 2, Epic = true)]
        BluelightBonusPack6 = 12005,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 3, Uncommon = true)]
        BluelightBonusPack7 = 12006,

        [BlackMarketKind(InventoryGift = true, Bonus = true, Tier = 3, Rare = true)]
        BluelightBonusPack8 = 12007,

        /// <summary>
        /// 13000 is the only member with AllianceCityTeleportBonusPack.
        /// </summary>
        [BlackMarketKind(AllianceCityTeleportBonusPack = true)]
        AllianceCityTeleport = 13000,

        /// <summary>
        /// 13001 to 13005 carry no BlackMarketKind attribute; the two percent boosts come first,
        /// followed by the three timed ones from 1H down to 15M.
        /// </summary>
        TowerOrFortificationUpgradeBoost25P = 13001, // Not allowed for purchase in BM
        TowerOrFortificationUpgradeBoost50P = 13002, // Not allowed for purchase in BM
        TowerOrFortificationUpgradeBoost1H = 13003, // Not allowed for purchase in BM
        TowerOrFortificationUpgradeBoost30M = 13004, // Not allowed for purchase in BM
        TowerOrFortificationUpgradeBoost15M = 13005 // Not allowed for purchase in BM
    }
}
