/*
 * Two technology groups, 1 and 2; the value 0 names no member.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public enum AllianceCityTechnologyGroupId
    {
        AttackingUnits = 1,
        DefensiveUnits = 2,
    }
}
