/*
 * Three order kinds numbered 0 to 2 by position; Distance = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public enum OrderTypeId
    {
        Distance,
        Influence,
        RelationStatus,
    }
}
