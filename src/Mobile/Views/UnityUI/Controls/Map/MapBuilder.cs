/*
 * Adds and removes map tiles as the scroll controller's view trapezium changes. On each change it
 * builds a bounding box rounded to whole blocks. Unless the view only rotated, it first drops
 * shown chunks that no longer qualify. It then walks the box chunk by chunk and fills the chunks
 * that qualify. ShowingRects and ShowingObjects must stay in step with the tiles that MapTypes has
 * handed out, and subclasses adjust the validation, restriction and reservation hooks.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
  public class MapBuilder : MonoBehaviour
  {
    /// <summary>
    /// Holds the shown tiles, keyed by restricted tile position.
    /// </summary>
    protected readonly Dictionary<MapPosStruct, MapObject> ShowingObjects = new Dictionary<MapPosStruct, MapObject>();
    protected readonly HashSet<MapRectStruct> ShowingRects = new HashSet<MapRectStruct>();
    public UUIScrollMapController Controller;
    [SerializeField]
    protected MapTypes MapTypes;
    [SerializeField]
    private int _chunkSize;
    [SerializeField]
    private int _tileSize;
    private bool _isInited;

    public virtual int Width
    {
      get
      {
        return this.MapTypes.Width;
      }
    }

    public int TileSize
    {
      get
      {
        return this._tileSize;
      }
    }

    public int BlockSize
    {
      get
      {
        // Gives the block size in the units of CurrentRect; for example, TileSize 4 and _chunkSize
        // 8 give 32.
        return this.TileSize * this._chunkSize;
      }
    }

    public int Scale
    {
      get
      {
        return this.Controller.Scale;
      }
    }

    private void OnEnable()
    {
      // Init runs at most once from here, so enabling the component again does not re-initialise
      // MapTypes.
      if (!this._isInited)
        this.Init();
      this.Controller.OnTrapeziumChanged += new Action<bool>(this.RefreshMap);
    }

    private void OnDisable()
    {
      this.Controller.OnTrapeziumChanged -= new Action<bool>(this.RefreshMap);
    }

    public void Init()
    {
      this._isInited = true;
      this.MapTypes.Init();
    }

    protected virtual bool ValidateRemoving(MapRectStruct bbox, MapRectStruct chunk, Tetragon trapezium)
    {
      if (bbox.Contains(chunk))
        return !GlobalMapHelper.QuadIntersectRect(chunk, trapezium) && !GlobalMapHelper.TrapeziumInRect(chunk, trapezium);
      return true;
    }

    protected virtual bool ValidateAdding(MapRectStruct chunk, Tetragon trapezium)
    {
      if (!this.ShowingRects.Contains(chunk) && (GlobalMapHelper.QuadIntersectRect(chunk, trapezium) || GlobalMapHelper.TrapeziumInRect(chunk, trapezium)))
        return true;
      return false;
    }

    private void RefreshMap(bool isRotated)
    {
      // Scales the trapezium down by Scale times TileSize, into the tile units that the chunk
      // tests use.
      Tetragon tetragon = this.Controller.CurrentTrapezium / (this.Scale * this.TileSize);
      MapRectStruct currentRect = this.Controller.CurrentRect;
      int blockSize = this.BlockSize;
      MapRectStruct boundingBox = GlobalMapHelper.RoundBoundingBox(currentRect, blockSize) / this.TileSize;
      // A pure rotation skips removal, so chunks are only ever added while the view rotates.
      if (!isRotated)
        this.RemoveInvisible(boundingBox, tetragon);
      this.FillViewRegion(boundingBox, tetragon);
    }

    private void RemoveInvisible(MapRectStruct bbox, Tetragon trapezium)
    {
      // The predicate releases a chunk's tiles as the chunk is removed, which keeps ShowingObjects
      // in step with ShowingRects.
      this.ShowingRects.RemoveWhere(chunk =>
      {
        bool shouldRemove = this.ValidateRemoving(bbox, chunk, trapezium);
        if (shouldRemove)
          this.CleanOutChunk(chunk);
        return shouldRemove;
      });
    }

    private void FillViewRegion(MapRectStruct bbox, Tetragon trapezium)
    {
      // Walks row by row from the box's X1, Y1 corner in steps of _chunkSize. With X 0..20, Y
      // 0..10 and _chunkSize 10, it tests (0-10, 0-10) and (10-20, 0-10), then wraps to Y1 = 10
      // and stops.
      MapRectStruct chunk = new MapRectStruct(bbox.X1, bbox.X1 + this._chunkSize, bbox.Y1, bbox.Y1 + this._chunkSize);
      while (chunk.Y1 < bbox.Y2)
      {
        if (this.ValidateAdding(chunk, trapezium))
        {
          this.ShowingRects.Add(chunk);
          this.FillChunk(chunk);
        }
        chunk.X1 += this._chunkSize;
        chunk.X2 += this._chunkSize;
        if (chunk.X1 >= bbox.X2)
        {
          chunk.X1 = bbox.X1;
          chunk.X2 = bbox.X1 + this._chunkSize;
          chunk.Y1 += this._chunkSize;
          chunk.Y2 += this._chunkSize;
        }
      }
    }

    private void RemoveMapTiles()
    {
      using (Dictionary<MapPosStruct, MapObject>.Enumerator enumerator = this.ShowingObjects.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          KeyValuePair<MapPosStruct, MapObject> kvp = enumerator.Current;
          this.MapTypes.ReleaseMapType(kvp.Value, false);
        }
      }
      this.ShowingObjects.Clear();
      this.ShowingRects.Clear();
    }

    private void CleanOutChunk(MapRectStruct chunk)
    {
      // Restricts the chunk exactly as FillChunk does, so the same keys are released.
      this.RestrictOnMap(ref chunk);
      for (int x = chunk.X1; x < chunk.X2; ++x)
      {
        for (int y = chunk.Y1; y < chunk.Y2; ++y)
          this.RemoveTile(new MapPosStruct(x, y), false);
      }
    }

    private void FillChunk(MapRectStruct chunk)
    {
      MapPosStruct offset = this.RestrictOnMap(ref chunk);
      for (int x = chunk.X1; x < chunk.X2; ++x)
      {
        for (int y = chunk.Y1; y < chunk.Y2; ++y)
          this.AddTile(x, y, offset);
      }
    }

    private void AddTile(int x, int y, MapPosStruct offset)
    {
      MapPosStruct mapPos = new MapPosStruct(x, y);
      this.AddTile(offset, mapPos, this.ChekReserved(mapPos, offset));
    }

    protected void AddTile(MapPosStruct offset, MapPosStruct mapPos, bool isReserved)
    {
      MapObject mapTile = this.MapTypes.GetMapTile(mapPos.X, mapPos.Y, isReserved);
      if (mapTile == null)
        return;
      // Centres the tile in its cell. For x 3, offset 0, TileSize 4 and Scale 2, the result is
      // 3*4*2 + 2*2 = 28. TileSize / 2 uses integer division.
      mapTile.CachedTransform.position = new Vector3((mapPos.X + offset.X) * this.TileSize * this.Scale + this.TileSize / 2 * this.Scale, 0.0f, (mapPos.Y + offset.Y) * this.TileSize * this.Scale + this.TileSize / 2 * this.Scale);
      // Dictionary.Add throws on a key that is already present, so a shown position must not be
      // added again.
      this.ShowingObjects.Add(mapPos, mapTile);
    }

    protected void RemoveTile(MapPosStruct mapPos, bool isReserved = false)
    {
      MapObject mapObject;
      // The entry is removed only when MapTypes accepts the release; otherwise it stays recorded.
      if (!this.ShowingObjects.TryGetValue(mapPos, out mapObject) || !this.MapTypes.ReleaseMapType(mapObject, isReserved))
        return;
      this.ShowingObjects.Remove(mapPos);
    }

    protected virtual MapPosStruct RestrictOnMap(ref MapRectStruct chunk)
    {
      // Returns the offset from GlobalMapHelper, which FillChunk passes on to AddTile and
      // ChekReserved.
      return GlobalMapHelper.RestrictOnMap(ref chunk, this.Width);
    }

    protected virtual bool ChekReserved(MapPosStruct mapPos, MapPosStruct offset)
    {
      // The base builder has no reservations, so every tile is requested as not reserved.
      return false;
    }
  }
}
