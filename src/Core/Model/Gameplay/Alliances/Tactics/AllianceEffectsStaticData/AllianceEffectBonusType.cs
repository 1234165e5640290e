/*
 * Bonus kinds 1 to 10, so 0 names none; the four attack and defence kinds take 1 to 4.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData
{
    public enum AllianceEffectBonusType
	{
		AirAttack = 1,
		ArtileryAttack = 2,
		AirDefence = 3,
		ArtileryDefence = 4,
		MovementSpeed = 5,
		BattleExperienceBonus = 6,
		ExtraDailyRobberies = 7,
		InfluencePoints = 8,
		ResourcesTUProductionBoost = 9,
		ResourcesMProductionBoost = 10
	}
}
