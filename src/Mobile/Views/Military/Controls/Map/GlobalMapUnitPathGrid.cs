/*
 * Hands out distinct cells of a width-by-height grid laid around one map position, so that several
 * unit paths ending there get different offsets. A request turns the approach direction into two
 * probe cells, half a cell ahead of and behind the grid centre. It then searches outward along
 * perpendicular lines and along the approach axis for the first free cell and marks it taken. The
 * cell's array index is returned as an id that DropCell later frees, and a running count of grabs
 * decides IsEmpty.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.Map
{
  public class GlobalMapUnitPathGrid
  {
    /// <summary>
    /// Counts grabs not yet dropped; GrabCellShift raises it on every call, including one that
    /// returns id -1, and IsEmpty reads it.
    /// </summary>
    private int _grabCellCount;
    /// <summary>
    /// Flat array indexed x * height + y; null means free, and a value (Vector2.zero) means taken.
    /// </summary>
    private readonly Vector2?[] _cellmap;
    private readonly int _height;
    private readonly int _width;
    private readonly float _cellSize;

    public GlobalMapUnitPathGrid(int width, int height, float cellSize)
    {
      _width = width;
      _height = height;
      _cellSize = cellSize;
      _cellmap = new Vector2?[width * height];
    }

    public bool IsEmpty { get { return _grabCellCount == 0; } }
    public int Height { get { return _height; } }
    public int Width { get { return _width; } }

    public Vector2 GrabCellShift(MapPosStruct from, MapPosStruct to, out int id)
    {
      _grabCellCount++;
      Vector2 result = new Vector2();
      var forward = Grab(from, to);
      if(forward == null)
      {
        id = -1;
        return result;
      }
      // The id equals the cell's array index, so DropCell(id) frees exactly this cell. The shift
      // is the cell's corner, measured from the grid's (0,0) corner, in cell-size units.
      id = forward.Value.X*_height + forward.Value.Y;
      return new Vector2(forward.Value.X * _cellSize, forward.Value.Y * _cellSize);
    }

    public void DropCell(int id)
    {
      // Throws on a negative or out-of-range id or when the count is zero; it does not check that
      // the cell was taken.
      if(_grabCellCount == 0 || id < 0 || id >= _cellmap.Length)
      {
        throw new InvalidOperationException("Empty or not correct id");
      }
      _grabCellCount--;
      _cellmap[id] = null;
    }

    public void Clear()
    {
      _grabCellCount = 0;
      for (var i = 0; i < _cellmap.Length; i++)
      {
        _cellmap[i] = null;
      }
    }

    /// <summary>
    /// Search order: the line from perp outward, the opposite line from forward, then both side
    /// lines at each step while walking from forward toward back and past it, then the same while
    /// walking from forward the other way. The first free cell found is taken, and null is returned
    /// when none of these lines has one.
    /// </summary>
    private MapPosStruct? GrabCellByDirection(MapPosStruct perp, MapPosStruct forward, MapPosStruct back)
    {
      if (Equals(perp, forward))
      {
        // A perp equal to forward would make the side step zero, and GoLine would then never leave
        // the grid.
        throw new ArgumentException(); //assert
      }
      var left = perp - forward;
      var cell = GoLine(perp, left.X, left.Y);
      if (cell != null)
      {
        return cell;
      }
      var right = forward - perp;
      cell = GoLine(forward, right.X, right.Y);
      if (cell != null)
      {
        return cell;
      }
      // step is non-zero because Grab rejects equal forward and back cells.
      var step = back - forward;
      var lineX = forward.X;
      var lineY = forward.Y;
      while (!(lineX < 0 || lineX >= _width || lineY < 0 || lineY >= _height))
      {
        cell = GoLine(new MapPosStruct(lineX, lineY), left.X, left.Y);
        if (cell != null)
        {
          return cell;
        }

        cell = GoLine(new MapPosStruct(lineX, lineY), right.X, right.Y);
        if (cell != null)
        {
          return cell;
        }
        lineX = lineX + step.X;
        lineY = lineY + step.Y;
      }
      var backLineX = forward.X;
      var backLineY = forward.Y;
      while (!(backLineX < 0 || backLineX >= _width || backLineY < 0 || backLineY >= _height))
      {
        cell = GoLine(new MapPosStruct(backLineX, backLineY), left.X, left.Y);
        if (cell != null)
        {
          return cell;
        }

        cell = GoLine(new MapPosStruct(backLineX, backLineY), right.X, right.Y);
        if (cell != null)
        {
          return cell;
        }
        backLineX = backLineX - step.X;
        backLineY = backLineY - step.Y;
      }
      return null;
    }

    /// <summary>
    /// Takes start if it is free; otherwise walks in the given step until the walk leaves the grid.
    /// Vector2.zero only marks a cell as taken.
    /// </summary>
    private MapPosStruct? GoLine(MapPosStruct start, int difX, int difY)
    {
      if (start.X >= 0 && start.X < _width && start.Y >= 0 && start.Y < _height
        && _cellmap[start.X * _height + start.Y] == null)
      {
        _cellmap[start.X * _height + start.Y] = Vector2.zero;
        return start;
      }
      // The walk begins one step past start, because start itself was just checked.
      int x = start.X + difX;
      int y = start.Y + difY;
      if (x < 0 || x >= _width || y < 0 || y >= _height)
      {
        return null;
      }
      for (int x1 = x, y1 = y; x1 < _width && x1 >= 0 && y1 < _height && y1 >= 0; x1 += difX, y1 += difY)
      {
        if (_cellmap[x1 * _height + y1] == null)
        {
          _cellmap[x1 * _height + y1] = Vector2.zero;
          return new MapPosStruct(x1, y1);
        }
      }
      return null;
    }

    private MapPosStruct? HitTestCell(Vector2 pos)
    {
      // Positions are relative to the grid centre: with width 4 and cell size 10, x = 0 maps to
      // 20, which is column 2.
      float x = pos.x + _width / 2F * _cellSize;
      float y = pos.y + _height / 2F * _cellSize;
      // Negatives are rejected before the cast, so (int) acts as floor for every accepted value.
      if (x < 0 || y < 0)
      {
        return null;
      }
      float column = (x / _cellSize);
      float row = (y / _cellSize);
      if (column >= _width || row >= _height)
      {
        return null;
      }
      return new MapPosStruct((int) column, (int) row);
    }

    /// <summary>
    /// Probes half a cell ahead of the centre and half a cell behind it along the direction, both
    /// moved a quarter cell on X. sideCell is the forward cell plus the back-to-forward step turned
    /// 90 degrees: forward (2,2) and back (1,2) give (2,3).
    /// </summary>
    private MapPosStruct? Grab(MapPosStruct dir, MapPosStruct cur)
    {
      // The direction points from cur toward dir, that is, from GrabCellShift's to argument toward
      // its from argument.
      var v = dir - cur;
      float dirX;
      float dirY;
      GetNormal(v.X, v.Y, out dirX, out dirY);
      var aheadX = dirX;
      var aheadY = dirY;
      var backX = -dirX;
      var backY = -dirY;
      aheadX = aheadX * (_cellSize * 0.50F);
      aheadY = aheadY * (_cellSize * 0.50F);
      // Example with width 4, cell size 10 and direction (1,0): ahead is (7.5,0) and hits cell
      // (2,2); back is (-2.5,0) and hits cell (1,2).
      aheadX += _cellSize * 0.25F;
      backX = backX * (_cellSize * 0.50F);
      backY = backY * (_cellSize * 0.50F);
      backX += _cellSize * 0.25F;
      var forwardCell = HitTestCell(new Vector2(aheadX, aheadY));
      var backCell = HitTestCell(new Vector2(backX, backY));
      // Null when a probe falls outside the grid or both probes hit the same cell; GrabCellShift
      // then reports id -1.
      if (backCell == null || forwardCell == null || (forwardCell.Value.X == backCell.Value.X && forwardCell.Value.Y == backCell.Value.Y))
      {
        return null;
      }
      var a = forwardCell.Value.X - backCell.Value.X;
      var b = forwardCell.Value.Y - backCell.Value.Y;
      var sideCell = new MapPosStruct(forwardCell.Value.X - b, forwardCell.Value.Y + a);
      return GrabCellByDirection(sideCell, forwardCell.Value, backCell.Value);
    }

    /// <summary>
    /// Scales (x,y) to unit length, for example (3,4) to (0.6,0.8).
    /// </summary>
    private static void GetNormal(int x, int y, out float x1, out float y1)
    {
      float l = Mathf.Sqrt((x*1F)*x  + (y* 1F)*y);
      x1 = x/l;
      y1 = y/l;
    }
  }

}
