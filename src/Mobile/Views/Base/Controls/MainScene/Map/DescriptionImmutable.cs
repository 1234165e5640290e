/*
 * GetMapTile always passes false, so these tiles are created even for reserved cells. On release,
 * a reserved tile stays out of the pool and Release returns false.
 */
using Assets.Core.Dependencies.Utility;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    public class DescriptionImmutable : Description
    {
        public DescriptionImmutable(DescriptionData data, ObjectPool<MapObject> pool)
            : base(data, pool)
        { }

        public override MapObject GetMapTile(int x, int y, bool isReserved)
        {
            return base.GetMapTile(x, y, false);
        }

        public override bool Release(MapObject tile, bool isReserved = false)
        {
            return !isReserved && base.Release(tile);
        }
    }
}
