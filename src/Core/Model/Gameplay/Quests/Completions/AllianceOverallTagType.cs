/*
 * Alliance overall tag kinds; None is 0, so it is the default.
 */
namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    public enum AllianceOverallTagType
    {
        None,
        KeptOwnFlag
    }
}
