/*
 * Supplies tile types from a small square byte grid. The cell is chosen by where a position lies
 * relative to a configured rectangle: outside it, on one of its edges, or inside it. Each axis is
 * reduced to 0, 1 or 2 before the grid is indexed.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Map;
using System;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
  public class CloudMapTypes : MapTypes, IRectSettable
  {
    public int TileSize;
    public byte[] Map = new byte[0];
    private MapRectStruct _mapRect = new MapRectStruct(int.MinValue, int.MaxValue, int.MinValue, int.MaxValue);

    public override void Init()
    {
      // A 9-byte Map gives Width 3; a length that is not a perfect square is truncated, so 10
      // bytes also give 3.
      this.Width = (int) Math.Sqrt(this.Map.Length);
      base.Init();
    }

    public void SetMapRect(MapRectStruct rect)
    {
      if (rect.X1 == 0 && rect.X2 == 0 && (rect.Y1 == 0 && rect.Y2 == 0))
        return;
      this._mapRect = rect / this.TileSize;
    }

    protected override int GetTileType(int x, int y)
    {
      CloudMapTypes.InterpretPosition(ref x, ref y, this._mapRect);
      // The index is x times Width plus y. With Width 3, a position on the X1 edge that is on
      // neither Y edge reads Map[1].
      return this.Map[x * this.Width + y];
    }

    private static void InterpretPosition(ref int pointX, ref int pointY, MapRectStruct rect)
    {
      int cellX = 1;
      int cellY = 1;
      // Zero and negative coordinates are first shifted up by one, so -5 becomes -4 and 0 becomes
      // 1.
      if (pointX <= 0)
        ++pointX;
      if (pointY <= 0)
        ++pointY;
      if (!rect.Contains(new MapPosStruct(pointX, pointY)))
      {
        // A position outside the rectangle uses the centre cell (1,1), the same cell as a position
        // strictly inside it.
        pointX = 1;
        pointY = 1;
      }
      else
      {
        if (pointX == rect.X1)
          cellX = 0;
        else if (pointX == rect.X2)
          cellX = 2;
        if (pointY == rect.Y1)
          cellY = 0;
        else if (pointY == rect.Y2)
          cellY = 2;
        pointX = cellX;
        pointY = cellY;
      }
    }
  }
}
