/*
 * Builds a tile layer of fixed width 256 over the chunks that lie outside a configured rectangle,
 * using the MapBuilder chunk walk.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
  public class CloudMapBuilder : MapBuilder, IRectSettable
  {
    private MapRectStruct _mapRect = new MapRectStruct(int.MinValue, int.MaxValue, int.MinValue, int.MaxValue);

    public override int Width
    {
      get
      {
        return 256;
      }
    }

    public void SetMapRect(MapRectStruct rect)
    {
      if (rect.X1 == 0 && rect.X2 == 0 && (rect.Y1 == 0 && rect.Y2 == 0))
        return;
      // The rectangle is divided by TileSize so it uses the same tile units as the chunks, which
      // RefreshMap also divides by TileSize.
      this._mapRect = rect / this.TileSize;
    }

    protected override bool ValidateRemoving(MapRectStruct bbox, MapRectStruct chunk, Tetragon trapezium)
    {
      // A chunk is removed only when it lies outside the view bounding box; the trapezium is not
      // checked.
      return !bbox.Contains(chunk);
    }

    protected override bool ValidateAdding(MapRectStruct chunk, Tetragon trapezium)
    {
      return !this._mapRect.Contains(chunk) && !this.ShowingRects.Contains(chunk);
    }

    protected override MapPosStruct RestrictOnMap(ref MapRectStruct chunk)
    {
      // Leaves the chunk unchanged and returns a default offset, so tiles skip the Width-based
      // restriction that the base class applies.
      return new MapPosStruct();
    }
  }
}
