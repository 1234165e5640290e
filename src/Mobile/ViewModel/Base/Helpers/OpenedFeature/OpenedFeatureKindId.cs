/*
 * Serializable opened-feature kinds with implicit values from SceneObject 0 to WisdomLevel 11.
 * Blank lines group the members but do not change their numbers.
 */
using System;

namespace Assets.Mobile.ViewModel.Base.Helpers.OpenedFeature
{
    [Serializable]
    public enum OpenedFeatureKindId
    {
        SceneObject,
        SessionChest,
        Events,
        DailyQuests,
        Vip,

        StrategyUnits,

        AdditionalContructionWorker,

        ExternalSlots,
        AnnexesFeature,
        ExternalBuilding,

        WisdomLevelsFeature,
        WisdomLevel
    }
}
