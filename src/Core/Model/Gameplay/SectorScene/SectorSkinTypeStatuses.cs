/*
 * Skin statuses numbered in declaration order, from Normal 0 to New 3.
 */
namespace Assets.Core.Model.Gameplay.SectorScene
{
    public enum SectorSkinTypeStatuses
    {
        Normal,
        Invisible,
        ForceDisabled,
        New
    }
}
