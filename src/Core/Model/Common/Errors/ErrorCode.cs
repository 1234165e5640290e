/*
 * Names the numeric fault codes, so a fault is compared against a member rather than a bare
 * number. Every value is written out, so the order of regions and of members in the file carries
 * no meaning, and moving a member changes nothing. Regions group members by the prefix before the
 * underscore, and each feature block starts on its hundred. Casting an int that no member holds to
 * ErrorCode still succeeds; the result just has no name.
 */
namespace Assets.Core.Model.Common.Errors
{
    /// <summary>
    /// Fault codes shared with the game server (FaultDto.Code) and raised locally through
    /// ClientLogicException. Codes are grouped by feature in blocks of 100; 99 asks for a client
    /// update, and some codes are tested as plain numbers (1511, 9005, 9006, 9008, 9011), so those
    /// stay free here. The texts come from the string resources by number.
    /// </summary>
    public enum ErrorCode
    {
        #region Service

        /// <summary>
        /// Service codes 50 to 99 are listed first but sit numerically between Generic (1 to 10)
        /// and Sector (100), so numbers below 100 are split across two regions and region order
        /// says nothing about numeric order.
        /// </summary>
        AnotherUserSessionIsActive = 50,
        UserIsBanned = 51,
        IpAddressIsBanned = 52,
        NoResponseInCache = 53,
        /// <summary>
        /// Payment and in-app codes start a new ten at 60 and Viber codes at 70, leaving 54 to 59
        /// and 64 to 69 without a member; a server code in those gaps casts to an unnamed value.
        /// </summary>
        PaymentValidation = 60,
        PaymentInvalidUserCrossLogin = 61,
        InAppItemAlreadyOwned = 62,
        InAppUserCanceled = 63,
        ViberAppBlocked = 70,
        ViberInvitationToBannedUser = 71,
        /// <summary>
        /// Despite its Generic_ prefix this member is filed under Service by its value: 99 is the
        /// highest number below Sector's 100.
        /// </summary>
        Generic_InvalidClientVersion = 99,

        #endregion

        #region Generic

        /// <summary>
        /// Generic starts at 1, so no member holds 0: default(ErrorCode), as in an unset field, has
        /// no name, Enum.IsDefined returns false for it and ToString gives "0".
        /// </summary>
        Generic_FunctionalityIsDisabled = 1,
        Generic_InsufficientUserLevel = 2,
        Generic_InvalidObjectType = 3,
        Generic_NotEnoughResources = 4,
        Generic_ObjectNotFound = 5,
        Generic_ObjectTypeMismatch = 6,
        Generic_ObjectTypeNotFound = 7,
        Generic_ObjectsDataMismatch = 8,
        Generic_TroopsWrongCount = 9,
        Generic_WrongResources = 10,

        #endregion

        #region Sector

        /// <summary>
        /// Each feature block's first member sits on its base: Sector 100, Shop 200, through
        /// WisdomSkills 2800. Dividing a code by 100 names its block, e.g. 1503 / 100 = 15 for
        /// Unit; codes under 100 all give 0, for Generic and Service alike.
        /// </summary>
        Sector_BuildingIsNotBroken = 100,
        Sector_InvalidAvatarId = 101,
        Sector_InvalidName = 102,
        Sector_NoItemToRenameSector = 103,
        Sector_NoItemToSelectCharacter = 104,

        /// <summary>
        /// Raised by the client only: the sector is already moving or is not active.
        /// </summary>
        Sector_TeleportationIsNotAvailable = 105,

        /// <summary>
        /// Raised by the client only: the delay after the last teleportation has not passed.
        /// </summary>
        Sector_TeleportationTooOften = 106,

        #endregion

        #region Shop

        /// <summary>
        /// In most blocks the names run alphabetically with the numbers rising alongside; since
        /// each value is explicit, a new member placed by name still needs the next unused number
        /// of its block, and renumbering an existing member changes what a server code means.
        /// </summary>
        Shop_ConstructionWorkersCountLimitReached = 200,
        Shop_NotEnoughConstructionBlocks = 201,
        Shop_NotEnoughItems = 202,
        Shop_ObjectCannotBeBought = 203,
        Shop_ObjectLimitReached = 204,
        Shop_TooLowMoneyBalance = 205,

        #endregion

        #region Boost

        Boost_BoostNotFound = 300,
        Boost_CannotBoostBrokenBuilding = 301,
        Boost_CannotBoostBuilding = 302,
        Boost_ObjectIdNotSet = 303,
        Boost_ObjectNotFoundOrNotConstructing = 304,
        Boost_ResourceConsumptionBonusBoostAlreadyActive = 305,
        Boost_ResourceMiningBoostAlreadyActive = 306,

        #endregion

        #region Cancel

        /// <summary>
        /// Cancel_ObjectNotFoundOrNotConstructing (404) and Boost_ObjectNotFoundOrNotConstructing
        /// (304) share a name after the prefix but are different codes, one per block.
        /// </summary>
        Cancel_CancelIsNotAllowed = 400,
        Cancel_CancellationPeriodIsOver = 401,
        Cancel_CouldCancelMovingForwardUnitOnly = 402,
        Cancel_CouldNotCancelTradingOfferUnit = 403,
        Cancel_ObjectNotFoundOrNotConstructing = 404,

        #endregion

        #region Skill

        Skill_CouldNotDiscardPointsFromImprovingSkill = 500,
        Skill_MaximumLevelReached = 501,
        Skill_NoDiscardItemFound = 502,
        Skill_NotEnoughSkillPoints = 503,
        Skill_RequiredSkillMissing = 504,
        Skill_SkillImprovementInProgress = 505,
        Skill_SkillInstantIsNotInProgress = 506,
        Skill_SkillNotFound = 507,
        Skill_WrongPointsAmountToDiscard = 508,

        #endregion

        #region Drawing

        Drawing_AlreadyExists = 600,
        Drawing_NotCollected = 601,
        Drawing_NotFound = 602,
        Drawing_PartNotFound = 603,

        #endregion

        #region BlackMarket

        /// <summary>
        /// BlackMarket uses 700 to 715, sixteen of its hundred numbers, so new codes of this block
        /// go from 716 up to 799 without reaching Alliance's 800.
        /// </summary>
        BlackMarket_CannotActivateBoughtItem = 700,
        BlackMarket_CannotFindBoughtItem = 701,
        BlackMarket_CannotFindItem = 702,
        BlackMarket_CaravansCapacityBoostLimitReached = 703,
        BlackMarket_DrawingPartAlreadyPurchased = 704,
        BlackMarket_DrawingPurchaseDailyLimitReached = 705,
        BlackMarket_InvalidCaravansCapacityBoostId = 706,
        BlackMarket_InvalidExtraFavoriteUsersBoostId = 707,
        BlackMarket_ItemHasNoEffects = 708,
        BlackMarket_MaximumExtraFavoriteUsersReached = 709,
        BlackMarket_PurchaseLimitIsReached = 710,
        BlackMarket_SaleableExperienceMaxLevelReached = 711,
        BlackMarket_StrategyTroopsPurchaseDailyLimitReached = 712,
        BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn = 713,
        BlackMarket_TechnologyShouldBeNearestToLearn = 714,
        BlackMarket_TroopsPurchaseDailyLimitReached = 715,

        #endregion

        #region Alliance

        Alliance_CannotTakeAchievementBonus = 800,
        Alliance_Deleted = 801,
        Alliance_InvalidName = 802,
        Alliance_InvalidShortName = 803,
        Alliance_InvitationNotFound = 804,
        Alliance_UserAlreadyInAlliance = 805,
        Alliance_UserIsNotAllianceMember = 806,
        Alliance_UserShouldPassTrialPeriod = 807,

        #endregion

        #region AllianceCity

        AllianceCity_AllianceHasNoCity = 900,
        AllianceCity_AllianceMemberIsOnTrialPeriod = 901,
        AllianceCity_CannotBuyCash = 902,
        AllianceCity_CannotBuyTechPoints = 903,
        AllianceCity_CantMoveCityOften = 904,
        AllianceCity_CityIsAlreadyOnMaxlevel = 905,
        AllianceCity_OperationIsNotPermitted = 906,
        AllianceCity_PositionIsTaken = 907,
        AllianceCity_RenamingForbidden = 908,
        AllianceCity_ResourcePackNotFound = 909,
        AllianceCity_TechnologyIsAlreadyOfMaxLevel = 910,
        AllianceCity_TechnologyIsUpgrading = 911,
        AllianceCity_TechnologyNotFound = 912,
        AllianceCity_TooLongName = 913,

        #endregion

        #region AllianceHelp

        AllianceHelp_BuildingIsNotFound = 1000,
        AllianceHelp_BuildingIsNotUnderConstruction = 1001,
        AllianceHelp_CanNotCreateRequestForTheSameBuildingLevelAgain = 1002,
        AllianceHelp_CanNotCreateRequestForTheSameObjectLevelAgain = 1003,
        AllianceHelp_ConsulateIsRequiredToCreateRequest = 1004,
        AllianceHelp_MaximumAttackRequestsCountForTodayReached = 1005,
        AllianceHelp_ObjectIsNotUnderConstruction = 1006,
        AllianceHelp_ObjectNotFound = 1007,
        AllianceHelp_RequestIsNotFound = 1008,
        AllianceHelp_RequestTypeIsNotFound = 1009,
        AllianceHelp_ResourcesShouldBePositive = 1010,
        AllianceHelp_TooMuchResourcesRequested = 1011,
        AllianceHelp_WrongDurationIndex = 1012,

        #endregion

        #region Kit

        /// <summary>
        /// A block with one member still holds its whole hundred: Kit's next code would be 1101,
        /// while 1200 already belongs to Occupation.
        /// </summary>
        Kit_WrongUserLevel = 1100,

        #endregion

        #region Occupation

        Occupation_OccupiedUsersLimitReached = 1200,
        Occupation_TooEarlyToCollectResources = 1201,
        Occupation_UserIsAlreadyOccupied = 1202,
        Occupation_UserIsNotOccupied = 1203,
        Occupation_WrongResourceTypeIdToCollect = 1204,

        #endregion

        #region ResourcesConversion

        ResourcesConversion_InvalidScaleFactor = 1300,
        ResourcesConversion_JobAlreadyInProgress = 1301,
        ResourcesConversion_StorageLimitWillBeExceeded = 1302,
        ResourcesConversion_TypeNotFound = 1303,

        #endregion

        #region Resurrection

        Resurrection_Disabled = 1400,
        Resurrection_HealingQueueLimitReached = 1401,
        Resurrection_HealingTroopsNotFound = 1402,
        Resurrection_TroopsNotHealedYet = 1403,
        Resurrection_WrongTroopsPassed = 1404,

        #endregion

        #region Unit

        /// <summary>
        /// Unit ends at 1505; a server code from 1506 to 1599 falls in this block's range but casts
        /// to an unnamed value.
        /// </summary>
        Unit_AttackMovingLimitReached = 1500,
        Unit_CaravanMovingLimitReached = 1501,
        Unit_ReconMovingLimitReached = 1502,
        Unit_UnitNotFound = 1503,
        Unit_UserIsNotUnitOwner = 1504,
        Unit_WrongUnitState = 1505,

        #endregion

        #region UserResourceFlow

        UserResourceFlow_DrawingCaravansTotalDailyLimitReached = 1600,
        UserResourceFlow_LimitReached = 1601,
        UserResourceFlow_ResourceCaravansTotalDailyLimitReached = 1602,
        UserResourceFlow_ResourceCaravansUserDailyLimitReached = 1603,

        #endregion

        #region LoyalityProgram

        /// <summary>
        /// ToString returns the member's name, so renaming one changes any text built from it while
        /// its number, and so its meaning to the server, stays the same.
        /// </summary>
        LoyalityProgram_NoPrizeForSuchDay = 1700,

        #endregion

        #region Gem

        Gem_AllSlotsAreAlreadyActive = 1800,
        Gem_CannotSetGemIntoSlot = 1801,
        Gem_GemIsAlreadyOfMaxLevel = 1802,
        Gem_GemLabIsNotAppropriateLevel = 1803,
        Gem_GemNotFound = 1804,
        Gem_InappropriateItemForSuchGem = 1805,
        Gem_IncorrectGemsCountForUpgrade = 1806,
        Gem_IncostintentGemsTypeOrLevel = 1807,
        Gem_ItemIsNotFound = 1808,
        Gem_NoFreeGemSlots = 1809,
        Gem_NoSuchActiveGem = 1810,
        Gem_UserDoesNotHaveItemForGemSlotActivation = 1811,
        Gem_UserDoesntHaveGems = 1812,

        #endregion

        #region Inventory

        Inventory_CouldNotFindSlot = 1900,
        Inventory_InventoryItemIsInProgress = 1901,

        #endregion

        #region Dragon

        /// <summary>
        /// Dragon_Disabled (2001) and Resurrection_Disabled (1400) are feature-specific, and
        /// Generic_FunctionalityIsDisabled (1) is a separate code, so a test for a switched-off
        /// feature must list each code it covers.
        /// </summary>
        Dragon_CannotBuyHits = 2000,
        Dragon_Disabled = 2001,
        Dragon_InvalidName = 2002,

        #endregion

        #region DragonAbility

        DragonAbility_AbilityImprovementInProgress = 2100,
        DragonAbility_AbilityImprovementNotInProgress = 2101,
        DragonAbility_AbilityInstantIsNotInProgress = 2102,
        DragonAbility_MaximumLevelReached = 2103,
        DragonAbility_NotEnoughAbilityPoints = 2104,
        DragonAbility_RequiredAbilityMissing = 2105,

        #endregion

        #region DragonActication

        DragonActication_ActivationPerDayLimitReached = 2200,
        DragonActication_ActiveAbilitiesLimitReached = 2201,
        DragonActication_ActiveVipAbilitiesLimitReached = 2202,
        DragonActication_AlreadyActivated = 2203,
        DragonActication_NotEnoughResources = 2204,

        #endregion

        #region ExternalBuilding

        /// <summary>
        /// ExternalBuilding_NotEnoughResources (2310) is a separate code from
        /// Generic_NotEnoughResources (4) and DragonActication_NotEnoughResources (2204); a check
        /// for missing resources by code has to name each one it means.
        /// </summary>
        ExternalBuilding_AlreadyActive = 2300,
        ExternalBuilding_BoostError = 2301,
        ExternalBuilding_BuildingHideError = 2302,
        ExternalBuilding_BuildingIsBroken = 2303,
        ExternalBuilding_BuildingIsNotBroken = 2304,
        ExternalBuilding_BuildingNotFound = 2305,
        ExternalBuilding_CollectPrizeError = 2306,
        ExternalBuilding_ConstructionInProgress = 2307,
        ExternalBuilding_ConstructionNotInProgress = 2308,
        ExternalBuilding_MaximumLevelReached = 2309,
        ExternalBuilding_NotEnoughResources = 2310,
        ExternalBuilding_ValidateConstructFailed = 2311,

        #endregion

        #region ExternalSlot

        ExternalSlot_SlotIsTaken = 2400,
        ExternalSlot_SlotNotFound = 2401,
        ExternalSlot_SlotsLimitReached = 2402,
        ExternalSlot_UserLowLevel = 2403,

        #endregion

        #region CitySkin

        CitySkin_AlreadyPurchased = 2500,
        CitySkin_Expired = 2501,
        CitySkin_NotFound = 2502,

        #endregion

        #region CooperativeAttack

        CooperativeAttack_CantBoostSupportAttack = 2600,

        #endregion

        #region Vip

        Vip_ThereIsNoActiveState = 2700,

        #endregion

        #region WisdomSkills

        /// <summary>
        /// WisdomSkills, at 2800, is the last block in the run of hundreds; the next number in use
        /// is 9000, so 2900 to 8999 hold no codes.
        /// </summary>
        WisdomSkills_PreviousSkillMustBeSelected = 2800,
        WisdomSkills_SecondSkillLevelCantBeBought = 2801,
        WisdomSkills_SkillIsAlreadyActive = 2802,
        WisdomSkills_SkillIsAlreadyAvailable = 2803,
        WisdomSkills_WisdomLevelIsLow = 2804,

        #endregion

        #region Location

        /// <summary>
        /// Location's numbers are not consecutive: after 9004 come 9007 and 9009, so its next free
        /// number is not the last one plus one.
        /// </summary>
        Location_ExceedDailyLimitForTowerUpdates = 9000,
        Location_NotEnoughTimeInAllianceToContributeResources = 9001,
        Location_TowerIsNotOccupied = 9002,
        Location_TowerNoSlotsForCurrentTowerLevel = 9003,
        Location_TowerSlotIsAlreadyBought = 9004,
        Location_TowerSlotNotFound = 9007,
        /// <summary>
        /// 9009 is the highest named value; a larger int casts to ErrorCode without error but has
        /// no name.
        /// </summary>
        Location_UserIsNotInAlliance = 9009,

        #endregion
    }
}
