/*
 * Hands out map offsets for units whose paths end on the same map position, keeping one
 * GlobalMapUnitPathGrid per destination taken from a pool on first use. GetShift grabs a cell in
 * that grid and centres its offset on the position. ReleaseShift frees one cell and returns the
 * grid to the pool once it is empty, while ReleaseAllShift clears the grid and returns it at once.
 * Both release methods throw when no grid is kept for the position.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Gameplay.Map;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.Map
{
  public class GlobalMapUnitPathGridController
  {
    private readonly ObjectPool<GlobalMapUnitPathGrid> _pool;
    private readonly float _segmentWith;
    private readonly int _gridSize;
    private readonly Dictionary<MapPosStruct, GlobalMapUnitPathGrid> _gridsDictionary = new Dictionary<MapPosStruct, GlobalMapUnitPathGrid>();

    public GlobalMapUnitPathGridController(float segmentWith, int gridSize)
    {
      _segmentWith = segmentWith;
      _gridSize = gridSize;
      // The pool builds new grids through CreateGrid, each gridSize by gridSize with segmentWith
      // as the cell size.
      _pool = new ObjectPool<GlobalMapUnitPathGrid>(null,null,null,CreateGrid);
    }

    public Vector2 GetShift(MapPosStruct dir, MapPosStruct to, out int id)
    {
      GlobalMapUnitPathGrid grid;
      if (_gridsDictionary.TryGetValue(to, out grid))
      {
        return CalculateShift(grid, dir, to, out id);
      }
      grid = _pool.Get();
      _gridsDictionary.Add(to, grid);
      return CalculateShift(grid, dir, to, out id);
    }

    private Vector2 CalculateShift(GlobalMapUnitPathGrid grid, MapPosStruct dir, MapPosStruct to, out int id)
    {
      var shift = grid.GrabCellShift(dir, to, out id);
      // Subtracting half the grid extent centres the offset: with gridSize 4 and segmentWith 10,
      // cell (2,2) gives (20,20) - (20,20) = (0,0), and cell (0,0) gives (-20,-20).
      return new Vector2(shift.x - _segmentWith * grid.Width / 2, shift.y - _segmentWith * grid.Height / 2);
    }

    public void ReleaseShift(MapPosStruct to, int id)
    {
      GlobalMapUnitPathGrid grid;
      if (_gridsDictionary.TryGetValue(to, out grid))
      {
        grid.DropCell(id);
        if (grid.IsEmpty)
        {
          _gridsDictionary.Remove(to);
          _pool.Release(grid);
        }
      }
      else
      {
        throw new InvalidOperationException("Grid not found");
      }
    }

    public void ReleaseAllShift(MapPosStruct to)
    {
      GlobalMapUnitPathGrid grid;
      if (_gridsDictionary.TryGetValue(to, out grid))
      {
        grid.Clear();
        _gridsDictionary.Remove(to);
        _pool.Release(grid);
      }
      else
      {
        throw new InvalidOperationException("Grid not found");
      }
    }

    private GlobalMapUnitPathGrid CreateGrid()
    {
      return new GlobalMapUnitPathGrid(_gridSize, _gridSize, _segmentWith);
    }
  }
}
