/*
 * Adapts the chunked map builder to track reserved positions on the global map. A per-position
 * count decides whether a spot is held as reserved. Reserving a spot releases the tile shown
 * there. Releasing the last reservation puts a normal tile back if the spot's chunk is shown and
 * no tile occupies it. The class also converts map positions into world points.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
  public class GlobalMapBuilder : MapBuilder
  {
    /// <summary>
    /// Holds the count of open reservations per unrestricted map position; a key exists only while
    /// its count is positive.
    /// </summary>
    private readonly Dictionary<MapPosStruct, int> _reserved = new Dictionary<MapPosStruct, int>();

    protected override bool ValidateRemoving(MapRectStruct bbox, MapRectStruct chunk, Tetragon trapezium)
    {
      if (bbox.Contains(chunk))
        return !GlobalMapHelper.QuadIntersectRect(chunk, trapezium) && !GlobalMapHelper.TrapeziumInRect(chunk, trapezium);
      return true;
    }

    protected override bool ValidateAdding(MapRectStruct chunk, Tetragon trapezium)
    {
      if (!this.ShowingRects.Contains(chunk) && (GlobalMapHelper.QuadIntersectRect(chunk, trapezium) || GlobalMapHelper.TrapeziumInRect(chunk, trapezium)))
        return true;
      return false;
    }

    public void AddReserved(MapPosStruct mapPos)
    {
      int count;
      if (this._reserved.TryGetValue(mapPos, out count))
      {
        int newCount = count + 1;
        this._reserved[mapPos] = newCount;
      }
      else
        this._reserved.Add(mapPos, 1);
      MapPosStruct restrictedPos = GlobalMapHelper.RestrictOnMap(mapPos, this.Width);
      // Every call releases the shown tile with isReserved true, not only the first. The position
      // is restricted first, because tiles are keyed by restricted position.
      this.RemoveTile(restrictedPos, true);
    }

    protected override bool ChekReserved(MapPosStruct mapPos, MapPosStruct offset)
    {
      mapPos = new MapPosStruct(mapPos.X + offset.X, mapPos.Y + offset.Y);
      // Adds back the offset that FillChunk received when it restricted the chunk, then looks up
      // the reservation.
      return this._reserved.ContainsKey(mapPos);
    }

    public Vector3 GetWorldPossition(MapPosStruct mapPos)
    {
      if (this.ShowingRects == null)
        this.Init();
      MapPosStruct restrictedPos = GlobalMapHelper.RestrictOnMap(mapPos, this.Width);
      // X and Z come from the raw position times Scale, and only the height uses the restricted
      // position. For example, (10, 20) at Scale 2 gives (20, depth, 40).
      return new Vector3(mapPos.X * this.Scale, this.MapTypes.GetDepth(restrictedPos.X, restrictedPos.Y), mapPos.Y * this.Scale);
    }

    public void RemoveReserved(MapPosStruct mapPos)
    {
      int count;
      // Releasing a position that was never reserved does nothing.
      if (!this._reserved.TryGetValue(mapPos, out count))
        return;
      int newCount = count - 1;
      if (newCount > 0)
      {
        this._reserved[mapPos] = newCount;
      }
      else
      {
        this._reserved.Remove(mapPos);
        MapRectStruct boundingBox = GlobalMapHelper.BuildBoundingBox(mapPos, this.BlockSize);
        if (!this.ShowingRects.Contains(boundingBox))
          return;
        MapPosStruct restrictedPos = GlobalMapHelper.RestrictOnMap(mapPos, this.Width);
        if (this.ShowingObjects.ContainsKey(restrictedPos))
          return;
        this.AddTile(GlobalMapHelper.CalculateRectOffset(boundingBox, this.Width), restrictedPos, false);
      }
    }
  }
}
