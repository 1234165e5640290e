/*
 * Relation kinds 0 to 5; None = 0 is the default value.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public enum KnownAllianceType
    {
        None = 0,
        War = 1,
        Enemy = 2,
        Ally = 3,
        NonAggressionPact = 4,
        Challenge = 5
    }
}
