/*
 * Map builder limited to a set rectangle: it adds only chunks that lie inside the rect given to
 * SetMapRect and are not already shown, and removes chunks once they leave the visible box.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
    public class MissingMapBuilder : MapBuilder, IRectSettable
    {
        private MapRectStruct _missingMapRect;

        public override int Width
        {
            get
            {
                return 256;
            }
        }

        public void SetMapRect(MapRectStruct rect)
        {
            _missingMapRect = rect / TileSize;
        }

        protected override bool ValidateRemoving(MapRectStruct bbox, MapRectStruct chunk, Tetragon trapezium)
        {
            return !bbox.Contains(chunk);
        }

        protected override bool ValidateAdding(MapRectStruct chunk, Tetragon trapezium)
        {
            return _missingMapRect.Contains(chunk) && !ShowingRects.Contains(chunk);
        }

        /// <summary>
        /// Leaves the chunk unchanged and returns a default position.
        /// </summary>
        protected override MapPosStruct RestrictOnMap(ref MapRectStruct chunk)
        {
            return new MapPosStruct();
        }
    }
}
