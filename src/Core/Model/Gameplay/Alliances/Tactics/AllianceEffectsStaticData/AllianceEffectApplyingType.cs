/*
 * Buff = 0, which is the default, and Debuff = 1.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData
{
    public enum AllianceEffectApplyingType
    {
        Buff = 0,
        Debuff = 1,
    }
}
