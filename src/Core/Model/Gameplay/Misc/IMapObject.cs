/*
 * Anything that reports its MapId through GetMapId.
 */
namespace Assets.Core.Model.Gameplay.Misc
{
    public interface IMapObject
    {
        MapId GetMapId();
    }
}
