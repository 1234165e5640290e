/*
 * Base for placing a square footprint on the global map. It follows the map's current position and
 * re-runs the subclass's ValidatePosition whenever that position or the map changes. Subclasses
 * set Size before base Initialize, which allocates Size×Size tile flags. The check helpers append
 * blocked absolute positions to a list, while InsideTiles exposes per-tile free flags to the view.
 * Subscriptions are made in OnEnabled and removed in OnDisabled, which also follow the military
 * map's MissingRect.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;
using System.Collections.Generic;
using UnityEngine;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
  public abstract class BaseTransferContext : RefreshableContext
  {
    public readonly MapPosProperty CurrentPosition = new MapPosProperty();
    public readonly IntProperty GlobalMapImageProperty = new IntProperty(0);
    public readonly BoolProperty CanBuild = new BoolProperty();
    public readonly ContextList<BoolContext> InsideTiles = new ContextList<BoolContext>();
	public readonly BoolProperty FireEnabled = new BoolProperty(false);
	public readonly BoolProperty ShowNoviceDome = new BoolProperty(false);

    /// <summary>
    /// Absolute map positions found blocked by the last validation; subclasses clear it and refill
    /// it.
    /// </summary>
    protected readonly List<MapPosStruct> OccupiedCoordinate = new List<MapPosStruct>();
    /// <summary>
    /// Side length of the square footprint in tiles; it must be set before base Initialize runs.
    /// </summary>
    protected int Size;
    protected MapRectStruct MissingRect;
    /// <summary>
    /// Frame number of the last validation triggered by a change event.
    /// </summary>
    private int _lastUpdate;

    protected override void Initialize(UserReadGuard user)
    {
      // One flag per tile, indexed x*Size+y. With Size 3 there are 9 flags, and tile (1,2) is at
      // index 5.
      InsideTiles.Set(new bool[Size * Size]);
      ValidatePosition(AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition);
    }

    protected override void OnEnabled()
    {
      var curPos = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition;
      curPos.OnChange += OnPostionChanged;
      AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.MapUpdated += OnPostionChanged;
      // Skipped until Initialize has allocated the tiles, because validation writes into them.
      if (InsideTiles.Count > 0)
      {
        ValidatePosition(curPos);
      }

      var globalMap = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
      // Only the military map has a missing rectangle; on other maps MissingRect keeps its
      // previous value.
      if (globalMap == null) return;
      globalMap.MissingRect.OnChange += OnMissingRectChanged;
      MissingRect = globalMap.MissingRect.Value;
    }

    private void OnMissingRectChanged()
    {
      var globalMap = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
      if (globalMap == null) return;
      MissingRect = globalMap.MissingRect.Value;
    }

    protected override void OnDisabled()
    {
      // When the scene context is already gone, there is nothing to unsubscribe from.
      if (AppViewModel<MainSceneManager>.Impl.Context == null) return;
      AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition.OnChange -= OnPostionChanged;
      AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.MapUpdated -= OnPostionChanged;

      var globalMap = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
      if (globalMap != null)
      {
        globalMap.MissingRect.OnChange -= OnMissingRectChanged;
      }
    }

    private void OnPostionChanged()
    {
      int frame = Time.frameCount;
      // Both CurrentPosition changes and MapUpdated lead here, so several events in one frame
      // validate only once.
      if (frame == _lastUpdate) return;
      _lastUpdate = frame;
      ValidatePosition(AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition);     
    }

    protected abstract void ValidatePosition(MapPosStruct curPos);

    protected bool ValidateOnPossibilityMap(MapPosStruct curPos, List<MapPosStruct> result)
    {
      bool anyTileValid = false;
      var minPos = GetMinPos(curPos);


      for (int i = 0; i < Size;i++)
      {
        for (int j = 0; j < Size; j++)
        {
          var pos = new MapPosStruct(minPos.X + i, minPos.Y + j);

          // The check uses the position adjusted by RestrictOnMap for the map width, but the
          // unadjusted pos is what gets recorded as blocked.
          var newPos = AppViewModel.AppView.MapHelper.RestrictOnMap(pos.X, pos.Y, AppViewModel.AppView.MapHelper.Width);

          bool valid = AppViewModel.AppView.MapHelper.ValiadatePoint(newPos.X, newPos.Y);
          if (valid)
          {
            anyTileValid = true;
          }
          else
          {
            result.Add(pos);
          }
        }
      }
      // True if at least one tile passed; tiles that failed have already been appended to result.
      return anyTileValid;
    }

    protected void UpdateInsideTiles(bool value)
    {
      for (int i = 0; i < InsideTiles.List.Count; i++)
      {
        InsideTiles.List[i].Set(value);
      }
    }

    protected BoolProperty GetInsideTile(MapPosStruct pos)
    {
      return GetInsideTile(pos.X, pos.Y);
    }

    protected BoolProperty GetInsideTile(int x, int y)
    {
      // x and y are offsets inside the footprint, from 0 to Size-1, not map coordinates.
      return InsideTiles.List[x * Size + y].IsFree;
    }

    protected bool ValidateOnMissingMap(MapPosStruct curPos, List<MapPosStruct> result)
    {
      // If the given position itself lies in the missing area, the whole placement fails and
      // nothing is added to result.
      if (MissingRect.Contains(curPos)) return false;

      var minPos = GetMinPos(curPos);

      for (int i = 0; i < Size; i++)
      {
        for (int j = 0; j < Size; j++)
        {
          var pos = new MapPosStruct(minPos.X + i, minPos.Y + j);
          if (MissingRect.Contains(pos))
          {
            result.Add(pos);
          }
        }
      }
      // True even when tiles were recorded; only the position check above can make this return
      // false.
      return true;
    }

    protected void ValidateOnUsers(MapPosStruct curPos, List<MapPosStruct> result)
    {
      var minPos = GetMinPos(curPos);
      // Inclusive bounds in the order minX, maxX, minY, maxY. Size 3 at corner (10,20) spans x
      // 10..12 and y 20..22.
      var rect = new MapRectStruct(minPos.X, minPos.X + Size - 1, minPos.Y, minPos.Y + Size - 1);
      AppModel.UserNotes.ValidateOnUsers(rect, result);
    }

    protected abstract MapPosStruct GetMinPos(MapPosStruct curPos);

    /// <summary>
    /// Item type of InsideTiles; its IsFree property is what GetInsideTile returns.
    /// </summary>
    public class BoolContext : SimpleContext, ISettableContext<bool>
    {
      public readonly BoolProperty IsFree = new BoolProperty();

      public void Set(bool value)
      {
        IsFree.Set(value);
      }
    }
  }
}
