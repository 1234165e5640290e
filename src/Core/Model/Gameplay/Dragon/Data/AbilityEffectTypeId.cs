/*
 * Effect kinds 0 to 22, with None = 0 as the default. Kinds 2 to 15 match the Dragon members of
 * EffectTypeId at their value plus 14, so ResearchAcceleration 2 matches
 * DragonResearchAcceleration 16. Kinds 20 to 22 match 30 to 32, at plus 10. SlotOpen and the four
 * Instantly kinds have no such counterpart.
 */
namespace Assets.Core.Model.Gameplay.Dragon.Data
{
    public enum AbilityEffectTypeId
    {
	    None						= 0,
	    SlotOpen					= 1,
	    ResearchAcceleration		= 2,
	    ConstructionAcceleration	= 3,
	    InfantryTrainingBoost		= 4,
	    ArmoredTrainingBoost		= 5,
	    ArtilleryTrainingBoost		= 6,
	    AirTrainingBoost			= 7,
	    SectorDefenceBonus			= 8,
	    BiochipConversionSpeed		= 9,
	    MoneyProduction				= 10,
	    TitaniteProduction			= 11,
	    UraniumProduction			= 12,
	    AbilitiesResearchAcceleration	= 13,
	    Points							= 14,
		HitRefreshTime					= 15,
		TroopsInstantly					= 16,
		MoneyInstantly					= 17,
		TitaniteInstantly				= 18,
		UraniumInstantly				= 19,
		TroopsSpeedBoost				= 20,
		OffencePowerBoost				= 21,
		DefensePowerBoost				= 22
    }
}
