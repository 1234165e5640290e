/*
 * Trigger package kinds. None is -1, the members from Revenge at 1 count up to
 * DistributingSkillTree at 14, and StarterPack is fixed at 17, leaving 15 and 16 unassigned.
 */
namespace Assets.Core.Model.Gameplay.Triggers
{
    public enum TriggerPackageType
    {
        None = -1,
        Revenge = 1,
        BattleFailure,
        GoldRunningLow,
        NegativeFoodProduction,
        ConstructionWorker,
        JoinedClan,
        Research,
        NoPurchasesBankVisit,
        VipLevelUp,
        Resurrection,
        UpgradeBuildings,
        ExtractorRig,
        BoostResearch,
        DistributingSkillTree,
        StarterPack = 17, // 0x00000011
    }
}
