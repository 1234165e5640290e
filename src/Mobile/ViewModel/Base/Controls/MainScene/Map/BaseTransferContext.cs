/*
 * Drives the map preview for placing a square footprint of Size by Size tiles around the current
 * global map position. Initialize builds one tile entry per cell of the square. After that, each
 * position change re-runs ValidatePosition, which the subclass implements by collecting blocked
 * world coordinates into OccupiedCoordinate from several checks: other cities, the missing-map
 * rectangle, the tile possibility map and other users. Blocked coordinates are mapped back into
 * the square to mark individual tiles, and CanBuild turns true only when nothing is blocked.
 * CitiesTransferContext applies this to alliance cities and, on apply, either creates the city or
 * teleports it.
 */
using System.Collections.Generic;

using Assets.Core.Dependencies.Config;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Misc;

using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Military.Popups;
using Assets.Mobile.Views.Base.Misc;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    /// <summary>
    /// Subclasses must set Size before calling base Initialize, because the tile list is sized from
    /// it.
    /// </summary>
    public abstract class BaseTransferContext : RefreshableContext
    {
        public readonly MapPosProperty CurrentPosition = new MapPosProperty();

        public readonly IntProperty GlobalMapImageProperty = new IntProperty(0);

        public readonly BoolProperty CanBuild = new BoolProperty();
        /// <summary>
        /// Flat grid of Size*Size per-tile flags, indexed by x * Size + y in coordinates local to
        /// the square's minimum corner.
        /// </summary>
        public readonly ContextList<BoolContext> InsideTiles = new ContextList<BoolContext>();

        public readonly BoolProperty FireEnabled = new BoolProperty(false);

        public readonly BoolProperty ShowNoviceDome = new BoolProperty(false);

        /// <summary>
        /// World positions found blocked during the last validation; ValidatePosition clears and
        /// refills it on each call.
        /// </summary>
        protected readonly List<MapPosStruct> OccupiedCoordinate = new List<MapPosStruct>();
        protected int Size;
        /// <summary>
        /// Refreshed only when the global map is a MilitaryGlobalMapContext; otherwise it keeps its
        /// default value.
        /// </summary>
        protected MapRectStruct MissingRect;

        protected abstract void ValidatePosition(MapPosStruct curPos);
        protected abstract MapPosStruct GetMinPos(MapPosStruct curPos);

        /// <summary>
        /// Allocates Size*Size tiles, all starting false, then validates the current position once
        /// so the grid is populated before any later revalidation.
        /// </summary>
        protected override void Initialize(UserReadGuard user)
        {
            InsideTiles.Set(new bool[Size * Size]);
            ValidatePosition(AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition);
        }

        protected override void OnEnabled()
        {
            var position = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition;
            position.OnChange += OnPostionChanged;
            // An empty tile list means Initialize has not built the grid yet, so validation is
            // skipped rather than indexing into missing tiles.
            if (InsideTiles.Count > 0)
                ValidatePosition(position);
            var context = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
            if (context == null)
                return;
            context.MissingRect.OnChange += OnMissingRectChanged;
            MissingRect = context.MissingRect.Value;
        }

        protected override void OnDisabled()
        {
            // With no scene context there is nothing to reach for unsubscribing, so the method
            // returns without detaching handlers.
            if (AppViewModel<MainSceneManager>.Impl.Context == null)
                return;
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition.OnChange -= OnPostionChanged;
            var context = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
            if (context != null)
                context.MissingRect.OnChange -= OnMissingRectChanged;
        }

        void OnMissingRectChanged()
        {
            var context = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
            if (context != null) MissingRect = context.MissingRect.Value;
        }

        void OnPostionChanged()
        {
            ValidatePosition(AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.CurrentPosition);
        }

        /// <summary>
        /// Walks every cell of the square. Each cell is wrapped by map width before it is checked
        /// against the tile map, but the unwrapped position is what gets recorded. Returns true if
        /// at least one cell is valid, so a partly invalid square still returns true while its
        /// invalid cells land in result.
        /// </summary>
        protected bool ValidateOnPossibilityMap(MapPosStruct curPos, List<MapPosStruct> result)
        {
            bool isValid = false;
            var cityMapPos = GetMinPos(curPos);
            for (int i = 0; i < Size; i++)
            {
                for (int j = 0; j < Size; j++)
                {
                    MapPosStruct pos = new MapPosStruct(cityMapPos.X + i, cityMapPos.Y + j);
                    MapPosStruct wrappedPos = GlobalMapHelper.RestrictOnMap(pos.X, pos.Y,
                            ProjectConfigurationObject<TilesMapDescriptor>.Instance.Width);
                    bool valid = ProjectConfigurationObject<TilesMapDescriptor>.Instance.ValiadatePoint(wrappedPos.X, wrappedPos.Y);
                    if (valid)
                        isValid = true;
                    else
                        result.Add(pos);
                }
            }

            return isValid;
        }

        protected void UpdateInsideTiles(bool value)
        {
            for (int i = 0; i < InsideTiles.List.Count; i++)
                InsideTiles.List[i].Set(value);
        }

        protected BoolProperty GetInsideTile(MapPosStruct pos)
        {
            return GetInsideTile(pos.X, pos.Y);
        }

        /// <summary>
        /// Example with Size 3: local (1, 2) maps to index 1 * 3 + 2 = 5. Local coordinates are
        /// expected to lie in 0..Size-1.
        /// </summary>
        protected BoolProperty GetInsideTile(int x, int y)
        {
            return InsideTiles.List[x * Size + y].IsFree;
        }

        /// <summary>
        /// If the centre position itself lies in the missing rectangle, it returns false without
        /// recording any cells. Otherwise it records each cell of the square that falls inside the
        /// rectangle and returns true.
        /// </summary>
        protected bool ValidateOnMissingMap(MapPosStruct curPos, List<MapPosStruct> result)
        {
            if (MissingRect.Contains(curPos))
                return false;

            var cityMapPos = GetMinPos(curPos);
            for (int i = 0; i < Size; i++)
            {
                for (int j = 0; j < Size; j++)
                {
                    MapPosStruct pos = new MapPosStruct(cityMapPos.X + i, cityMapPos.Y + j);
                    if (MissingRect.Contains(pos))
                        result.Add(pos);
                }
            }
            return true;
        }

        protected void ValidateOnUsers(MapPosStruct curPos, List<MapPosStruct> result)
        {
            var min = GetMinPos(curPos);
            // Argument order is min X, max X, min Y, max Y. With Size 3 and minimum corner (10,
            // 20), the rectangle spans X 10..12 and Y 20..22.
            MapRectStruct rect = new MapRectStruct(min.X, min.X + Size - 1, min.Y, min.Y + Size - 1);
            AppModel.UserNotes.ValidateOnUsers(rect, result);
        }

        /// <summary>
        /// Per-tile entry whose IsFree flag is what UpdateInsideTiles and GetInsideTile read and
        /// write.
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

    public class CitiesTransferContext : BaseTransferContext
    {
        public readonly BoolProperty IsIntersectCity = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            StaticAllianceCityData data = StaticData.Current.AllianceCityData;
            // The alliance city's current level selects the image state shown in the map preview.
            int prev = data.GetCityStateByLevel(user.Alliance.City.Level);

            GlobalMapImageProperty.Set(prev);
            // Size must be set here, before base.Initialize allocates the tile grid from it.
            Size = data.CitySize;
            base.Initialize(user);
        }

        protected override void ValidatePosition(MapPosStruct curPos)
        {
            // Resets state from the previous position: every tile starts free, and the checks
            // below mark the blocked ones.
            OccupiedCoordinate.Clear();
            UpdateInsideTiles(true);
            CurrentPosition.Set(curPos);
            bool isValid = false;
            // A true result here means no clash with another city.
            bool isClearOfCities = ValidateOnCities(curPos, OccupiedCoordinate);
            bool isClearOfMissingMap = ValidateOnMissingMap(curPos, OccupiedCoordinate);
            IsIntersectCity.Set(isClearOfCities);
            // If either early check fails, the whole square is marked blocked and the finer checks
            // are skipped, so isValid stays false.
            if (!isClearOfCities || !isClearOfMissingMap)
            {
                UpdateInsideTiles(false);
            }
            else
            {
                isValid = ValidateOnPossibilityMap(curPos, OccupiedCoordinate);
                ValidateOnUsers(curPos, OccupiedCoordinate);
                var cityPos = GetMinPos(curPos);

                // Positions are turned local by subtracting the same corner the square was built
                // from, so the local index matches the tile grid.
                for (int i = 0; i < OccupiedCoordinate.Count; i++)
                    GetInsideTile(OccupiedCoordinate[i] - cityPos).Set(false);
            }

            // Building needs every check to pass and no blocked cell from any of them. A square
            // with one invalid tile fails through the count even though isValid is true.
            CanBuild.Set(isClearOfCities && isClearOfMissingMap && isValid && OccupiedCoordinate.Count == 0);
        }

        protected override MapPosStruct GetMinPos(MapPosStruct curPos)
        {
            return curPos.GetMinCityPos();
        }

        /// <summary>
        /// Reads the user's city state under a read guard. Without an alliance city it places a new
        /// one at the previewed position; otherwise it runs the teleport flow with UseTeleport as
        /// the action to perform.
        /// </summary>
        public void OnApplyClick()
        {
            bool alreadyCreated;
            using (var cache = AppModel.ReadUser())
                alreadyCreated = !cache.Alliance.City.HasAllianceCity;
            if (alreadyCreated)
                AllianceCityHelper.CreateCity(CurrentPosition.GetPos(), false);
            else
                AllianceCityHelper.UseCityTeleport<MilitaryTeleportationUnavailablePopupContext.State>(UseTeleport);
        }

        void UseTeleport()
        {
            // Teleports to the previewed position, then hides the alliance city placement overlay.
            new TeleportCityCmd(CurrentPosition.GetPos()).Execute();
            AppViewModel<MainSceneManager>.Impl.HideAllianceCityPlaces();
        }

        /// <summary>
        /// Delegates the city-overlap check to the location notes, passing result so clashing
        /// positions can be added to it.
        /// </summary>
        static bool ValidateOnCities(MapPosStruct curPos, List<MapPosStruct> result)
        {
            return AppModel.LocationNotes.ValidateCityPosV2(curPos, result);
        }
    }
}
