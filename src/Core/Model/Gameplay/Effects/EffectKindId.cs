/*
 * Numeric ids for effect kinds, with Misc at 0, then resource production, defence, offence, troop
 * speed and biochip conversion speed.
 */
namespace Assets.Core.Model.Gameplay.Effects{
	public enum EffectKindId{
		Misc = 0,
		UraniumProduction = 1,
		TitaniteProduction = 2,
		MoneyProduction = 3,
		SectorDefensePower = 4,
		TroopsDefenceAndOffence = 5,
		TroopsDefence = 6,
		TroopsOffence = 7,
		TroopsSpeed = 8,
		BiochipConversionSpeed = 9
	}
}
