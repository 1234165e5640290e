/*
 * Checks where an alliance city would be placed or moved on the global map, then applies the
 * choice. Initialize sets the map image from the city level and the footprint size from static
 * city data. Each ValidatePosition run resets the tiles and collects blocked positions from the
 * city, missing-area, map and user checks. It then marks those positions on the grid and sets
 * CanBuild. OnApplyClick creates a city if the alliance has none; otherwise it asks for a
 * teleport.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Popups;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
  public class CitiesTransferContext : BaseTransferContext
  {

    public readonly BoolProperty IsIntersectCity = new BoolProperty();
    protected override void Initialize(UserReadGuard user)
    {
      var cityData = StaticData.Current.AllianceCityData;

      int state = cityData.GetCityStateByLevel(user.Alliance.City.Level);
      GlobalMapImageProperty.Set(state);

      // Must come before base.Initialize, which sizes InsideTiles from Size.
      Size = cityData.CitySize;
      base.Initialize(user);
    }

    protected override void ValidatePosition(MapPosStruct curPos)
    {
      // Starts from an all-free grid and an empty list, so blocks left from the previous position
      // are cleared.
      OccupiedCoordinate.Clear();
      UpdateInsideTiles(true);

      CurrentPosition.Set(curPos);

      bool anyTileValid = false;
      bool isClearOfCities = ValidateOnCities(curPos, OccupiedCoordinate);
      bool isClearOfMissingMap = ValidateOnMissingMap(curPos, OccupiedCoordinate);

      bool isInsideMap = IsInsideMap(curPos);
      IsIntersectCity.Set(isClearOfCities);

      // If any whole-footprint check fails, every tile is blocked and the per-tile checks are
      // skipped, leaving anyTileValid false.
      if (!isInsideMap || !isClearOfCities || !isClearOfMissingMap)
      {
        UpdateInsideTiles(false);
      }
      else
      {
        anyTileValid = ValidateOnPossibilityMap(curPos, OccupiedCoordinate);
        ValidateOnUsers(curPos, OccupiedCoordinate);

        // Recorded positions are absolute; subtracting the corner the square was built from
        // turns them into grid coordinates.
        var minCityPos = GetMinPos(curPos);
        for (int i = 0; i < OccupiedCoordinate.Count; i++)
        {
          GetInsideTile(OccupiedCoordinate[i] - minCityPos).Set(false);
        }
      }

      // Every check must pass. For example, one tile taken by a user leaves anyTileValid true but
      // Count at 1, so CanBuild is false.
      CanBuild.Set(isInsideMap && isClearOfCities && isClearOfMissingMap && anyTileValid && OccupiedCoordinate.Count == 0);
    }

    protected override MapPosStruct GetMinPos(MapPosStruct curPos)
    {
      return curPos.GetMinCityPos();
    }

    private bool IsInsideMap(MapPosStruct pos)
    {
      var cityData = StaticData.Current.AllianceCityData;
      var minCityPos = pos.GetMinCityPos();
      // Inclusive bounds from the city's corner, matching the footprint the other checks use.
      var rect = new MapRectStruct(minCityPos.X, minCityPos.X + cityData.CitySize - 1, minCityPos.Y, minCityPos.Y + cityData.CitySize - 1);
      var mapSize = AppModel.Map.GetMapSize(MapCacheTypeId.Map);
      return mapSize.IsInside(rect);
    }

    private static bool ValidateOnCities(MapPosStruct curPos, List<MapPosStruct> result)
    {
      return AppModel.LocationNotes.ValidateCityPosV2(curPos, result);
    }

    public void OnApplyClick()
    {
      bool hasNoCity;
      // The read guard is released before acting, so the city commands run without it held.
      using (var user = AppModel.ReadUser())
      {
        hasNoCity = !user.Alliance.City.HasAllianceCity;
      }

      if (hasNoCity)
      {
        AllianceCityHelper.CreateCity(CurrentPosition.GetPos());
      }
      else
      {
        // UseTeleport is passed as a callback; it sends the teleport command and hides the city
        // placement overlay.
        AllianceCityHelper.UseCityTeleport<MilitaryTeleportationUnavailablePopupContext.State>(UseTeleport);
      }
    }

    private void UseTeleport()
    {
      new TeleportCityCmd(CurrentPosition.GetPos()).Execute();

      AppViewModel<MainSceneManager>.Impl.HideAllianceCityPlaces();
    }
  }
}
