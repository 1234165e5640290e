/*
 * Result of a purchase check. CanBeBought at 0 is the only success value, and 1 to 9 each name a
 * reason a purchase is not possible, so comparing against 0 separates success from refusal.
 */
namespace Assets.Core.Model.Gameplay.Users
{
    public enum BuyableStatus
    {
        CanBeBought = 0,
        CannotBeBought = 1,
        NotEnoughResources = 2,
        RequiredObjectsMissing = 3,
        ObjectsOfSameGroupInProgress = 4,
        ObjectsLimitReached = 5,
        MaximumLevelReached = 6,
        ExistingObjectsOfSameTypeShouldHaveMaxLevel = 7,
        LowUserLevel = 8,
        AllianceRankIsTooLow = 9,
    }
}
