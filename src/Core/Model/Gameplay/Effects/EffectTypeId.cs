/*
 * Effect kinds with None = 0 as the default. The values are sparse, so code that walks them should
 * use Enum.GetValues rather than a counted loop.
 */
namespace Assets.Core.Model.Gameplay.Effects
{
    /// <summary>
    /// Groups: 1 to 15 user and location effects, 16 to 32 dragon effects, 33 to 38 effects of
    /// temporary sector skins, 1013 to 1016 mining boosts. 5, 6, 10 to 12 and 39 to 1012 are
    /// unused.
    /// </summary>
    public enum EffectTypeId
	{
		None						= 0,
		UserFullProtection			= 1,
        UserProtectionIntelligence  = 2,
        UserAutoMoveTroopsBunker		= 3,
		SectorDefensePowerBonus		= 4,
        LocationFullProtection = 7,
	    UserAttackPowerBonus = 8,
		UserDefensePowerBonus		= 9,
		UserBonusBattleExperience	= 13,
		UserAttackAndDefensePowerBonus = 14,
		UserFakeArmy				= 15,
        /// <summary>
        /// Dragon effects 16 to 29 are AbilityEffectTypeId 2 to 15 plus 14, in the same order.
        /// </summary>
        DragonResearchAcceleration            = 16,
        DragonConstructionAcceleration        = 17,
        DragonInfantryTrainingBoost           = 18,
        DragonArmoredTrainingBoost            = 19,
        DragonArtilleryTrainingBoost          = 20,
        DragonAirTrainingBoost                = 21,
        DragonSectorDefenceBonus              = 22,
        DragonBiochipConversionSpeed          = 23,
        DragonMoneyProduction                 = 24,
        DragonTitaniteProduction              = 25,
        DragonUraniumProduction               = 26,
        DragonAbilitiesResearchAcceleration   = 27,
        DragonPoints                          = 28,
        DragonHitRefreshTime                  = 29,
	    /// <summary>
	    /// Values 30 to 32 match AbilityEffectTypeId TroopsSpeedBoost, OffencePowerBoost and
	    /// DefensePowerBoost, 20 to 22, plus 10.
	    /// </summary>
	    DragonTroopsSpeedBoost				  = 30,
        DragonOffencePowerBoost               = 31,
	    DragonDefensePowerBoost				  = 32,

        TemporarySectorSkin                   = 33,
        AllResourcesProductionAcceleration    = 34,
        AllTroopsTrainingSpeed                = 35,
        CaravanSpeedBonus                     = 36,
        ItemsPowderingAcceleration            = 37,
        ItemsDustBonus                        = 38,

		/// <summary>
		/// Mining boosts 1013 to 1015 list uranium, titanite, money, the same order as MineKindId's
		/// first three members; MoneyConsumptionReduce follows at 1016.
		/// </summary>
		UraniumMiningBoost			= 1013,
        TitaniteMiningBoost			= 1014,
        MoneyMiningBoost			= 1015,
		MoneyConsumptionReduce		= 1016
	}
}
