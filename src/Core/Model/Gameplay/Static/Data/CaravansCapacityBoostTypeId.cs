/*
 * Caravan capacity boost levels 1 to 3; only the first is explicit, and the others follow by
 * increment.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public enum CaravansCapacityBoostTypeId
    {
        BoostValue1 = 1,
        BoostValue2,
        BoostValue3,
    }
}
