using System;
using Assets.Core.Model.Gameplay.Map;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.Map
{
  /// <summary>
  /// Occupancy grid of cells around one map point. Each used cell gives one path marker its own
  /// offset, so markers do not overlap.
  /// </summary>
  public class GlobalMapUnitPathGrid
  {
    private int _grabCellCount;
    private readonly Vector2?[] _cellmap;
    private readonly int _height;
    private readonly int _width;
    private readonly float _cellSize;

    public GlobalMapUnitPathGrid(int width, int height, float cellSize)
    {
      _width = width;
      _height = height;
      _cellSize = cellSize;
      // Cells are stored by column: index = X * height + Y. In a 3x3 grid, cell (2,1) has index 7.
      _cellmap = new Vector2?[width * height];
    }

    public bool IsEmpty { get { return _grabCellCount == 0; } }
    public int Height { get { return _height; } }
    public int Width { get { return _width; } }

    /// <summary>
    /// Returns the cell corner in world units measured from the grid corner. With a cell size of
    /// 10, cell (2,1) gives (20,10). When no cell is free, it returns the zero vector and an id of
    /// -1.
    /// </summary>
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
      id = forward.Value.X*_height + forward.Value.Y;
      return new Vector2(forward.Value.X * _cellSize, forward.Value.Y * _cellSize);
    }

    /// <summary>
    /// Throws for -1, so an id from a failed grab must not be dropped.
    /// </summary>
    public void DropCell(int id)
    {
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
    /// Search order: the side cell and then onward along the left step, the forward cell and then
    /// along the right step, then lines stepping from forward toward back with both sides tried at
    /// each step, and finally the opposite direction. The first free cell found is marked as taken.
    /// </summary>
    private MapPosStruct? GrabCellByDirection(MapPosStruct perp, MapPosStruct forward, MapPosStruct back)
    {
      // Equal cells would give a zero step, and GoLine with a zero step would test one taken cell
      // forever.
      if (Equals(perp, forward))
      {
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
      var get = back - forward;
      var cur = forward.X;
      var cur1 = forward.Y;
      while (!(cur < 0 || cur >= _width || cur1 < 0 || cur1 >= _height))
      {
        cell = GoLine(new MapPosStruct(cur, cur1), left.X, left.Y);
        if (cell != null)
        {
          return cell;
        }

        cell = GoLine(new MapPosStruct(cur, cur1), right.X, right.Y);
        if (cell != null)
        {
          return cell;
        }
        cur = cur + get.X;
        cur1 = cur1 + get.Y;
      }
      var back_cur = forward.X;
      var back_cur1 = forward.Y;
      while (!(back_cur < 0 || back_cur >= _width || back_cur1 < 0 || back_cur1 >= _height))
      {
        cell = GoLine(new MapPosStruct(back_cur, back_cur1), left.X, left.Y);
        if (cell != null)
        {
          return cell;
        }

        cell = GoLine(new MapPosStruct(back_cur, back_cur1), right.X, right.Y);
        if (cell != null)
        {
          return cell;
        }
        back_cur = back_cur - get.X;
        back_cur1 = back_cur1 - get.Y;
      }
      return null;
    }

    /// <summary>
    /// Takes p1 if it is free; otherwise walks in the given step until the walk leaves the grid.
    /// Vector2.zero only marks a cell as taken.
    /// </summary>
    private MapPosStruct? GoLine(MapPosStruct p1, int difX, int difY)
    {
      if (p1.X >= 0 && p1.X < _width && p1.Y >= 0 && p1.Y < _height
        && _cellmap[p1.X * _height + p1.Y] == null)
      {
        _cellmap[p1.X * _height + p1.Y] = Vector2.zero;
        return p1;
      }
      int x = p1.X + difX;
      int y = p1.Y + difY;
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
      // pos is measured from the grid centre. With a width of 4 and a cell size of 10, x = -3
      // becomes 17, which is column 1.
      float x = pos.x + _width / 2F * _cellSize;
      float y = pos.y + _height / 2F * _cellSize;
      if (x < 0 || y < 0)
      {
        return null;
      }
      float i1 = (x / _cellSize);
      float i2 = (y / _cellSize);
      if (i1 >= _width || i2 >= _height)
      {
        return null;
      }
      return new MapPosStruct((int) i1, (int) i2);
    }

    /// <summary>
    /// Probes half a cell ahead of the centre and half a cell behind it along the direction, both
    /// moved a quarter cell on X. l2 is the forward cell plus the back-to-forward step turned 90
    /// degrees: forward (2,2) and back (1,2) give (2,3).
    /// </summary>
    private MapPosStruct? Grab(MapPosStruct dir, MapPosStruct cur)
    {
      var v = dir - cur;
      float x1;
      float y1;
      GetNormal(v.X, v.Y, out x1, out y1);
      var perp = x1;
      var perp1 = y1;
      var back = -x1;
      var back1 = -y1;
      perp = perp * (_cellSize * 0.50F);
      perp1 = perp1 * (_cellSize * 0.50F);
      perp += _cellSize * 0.25F;
      back = back * (_cellSize * 0.50F);
      back1 = back1 * (_cellSize * 0.50F);
      back += _cellSize * 0.25F;
      var c = HitTestCell(new Vector2(perp, perp1));
      var c1 = HitTestCell(new Vector2(back, back1));
      if (c1 == null || c == null || (c.Value.X == c1.Value.X && c.Value.Y == c1.Value.Y))
      {
        return null;
      }
      var a = c.Value.X - c1.Value.X;
      var b = c.Value.Y - c1.Value.Y;
      var l2 = new MapPosStruct(c.Value.X - b, c.Value.Y + a);
      return GrabCellByDirection(l2, c.Value, c1.Value);
    }

    private static void GetNormal(int x, int y, out float x1, out float y1)
    {
      // Unit vector: (3,4) gives (0.6,0.8).
      float l = Mathf.Sqrt((x*1F)*x  + (y* 1F)*y);
      x1 = x/l;
      y1 = y/l;
    }
  }

}
