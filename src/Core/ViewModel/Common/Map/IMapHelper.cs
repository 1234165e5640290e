/*
 * Map utilities: validates a point, exposes the map Width, restricts a position to the map, and
 * formats distances from two positions or from a raw double.
 */
using Assets.Core.Model.Gameplay.Map;

namespace Assets.Core.ViewModel.Common.Map
{
    public interface IMapHelper
    {
        bool ValiadatePoint(int x, int y);
        int Width { get;}
        MapPosStruct RestrictOnMap(int posX, int posY, int width);
        string GetDistanceString(MapPos pos1, MapPos pos2);
        string GetDistanceString(MapPosStruct pos1, MapPosStruct pos2);
        string GetDistanceString(double distance);
    }
}
