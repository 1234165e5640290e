/*
 * Ids for kinds of opened feature, with explicit values 0 to 6 and no gaps; SceneObject at 0 is
 * the default.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public enum OpenedFeatureKindId
    {
        SceneObject = 0,
        SessionChest = 1,
        Events = 2,
        DailyQuests = 3,
        Vip = 4,
        StrategyUnits = 5,
        AdditionalContructionWorker = 6,
    }
}
