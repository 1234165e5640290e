/*
 * Trigger event ids in two blocks: 1 to 15 counted by increment from Revenge, and explicit ids
 * from 1000 up.
 */
namespace Assets.Core.Model.Gameplay.Triggers.Data
{
    public enum TriggerEventType
    {
        /// <summary>
        /// Only this member is explicit, so inserting a member in this block shifts every later
        /// value; for example, LongSessions is 15.
        /// </summary>
        Revenge = 1,
        BattleFailure,
        GoldRunningLow,
        NegativeMoneyProduction,
        OutOfWorkers,
        JoinedAlliance,
        OneDrawingLeftToResearch,
        NoPurchasesBankVisit,
        VipLevelUp,
        Resurrection,
        BuildingUpgradeToAdditionalLevel,
        ExtractorRig,
        BoostResearch,
        DistributingSkillTree,
        LongSessions,
        BattleReportOpened = 1000, // 0x000003E8
        BuildingFinished = 1001, // 0x000003E9
        SkillTreeOpened = 1002, // 0x000003EA
        /// <summary>
        /// The value 1003 is unassigned between SkillTreeOpened and TechTreeOpened.
        /// </summary>
        TechTreeOpened = 1004, // 0x000003EC
    }
}
