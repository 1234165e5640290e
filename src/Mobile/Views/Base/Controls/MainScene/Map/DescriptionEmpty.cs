/*
 * A description that yields no tile: GetMapTile returns null and Release just returns true, so the
 * null pool is never used.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    public class DescriptionEmpty : Description
    {
        public DescriptionEmpty(DescriptionData data)
            : base(data, null)
        { }

        public override MapObject GetMapTile(int x, int y, bool isReserved)
        {
            return null;
        }

        public override bool Release(MapObject tile, bool isReserved = false)
        {
            return true;
        }
    }
}
