/*
 * Sector scene modes with implicit values: Normal 0, Edit 1, Buy 2 and Guest 3.
 */
namespace Assets.Core.Model.Gameplay.SectorScene
{
    public enum SectorState
    {
        Normal,
        Edit,
        Buy,
        Guest,
    }
}
