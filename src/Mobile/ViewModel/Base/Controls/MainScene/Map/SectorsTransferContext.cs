/*
 * Drives a sector-selection preview on the global map for directed teleports. Initialize applies
 * the map skin and records the user's map position before base setup, and Refresh keeps that
 * position current. ValidatePosition gathers occupied coordinates from several checks, marks the
 * affected preview tiles unavailable and sets CanBuild. OnApplyClick runs the teleport checks and
 * opens the teleport popup for the current position.
 */
using System.Collections.Generic;

using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Controls.MainScene;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Map;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class SectorsTransferContext : BaseTransferContext
    {
        private MapPos _userPosition;

        public SectorsTransferContext()
            : base()
        {
        }

        protected override void Initialize(UserReadGuard user)
        {
            var overridesId = GlobalMapSectorsHelper.GetSectorFullSkinId(user, AppModel.UserNotes[user.Id]);
            GlobalMapImageProperty.Set(overridesId);

            _userPosition = user.MapPos;

            Size = 3;

            base.Initialize(user);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Map.OnChangingToMapPos);
        }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            _userPosition = user.MapPos;
        }

        protected override void ValidatePosition(MapPosStruct curPos)
        {
            // Clearing the list and resetting every tile to true first keeps results from the
            // previous position from carrying over.
            OccupiedCoordinate.Clear();
            this.UpdateInsideTiles(true);
            CurrentPosition.Set(curPos);

            ValidateOnPossibilityMap(curPos, OccupiedCoordinate);
            ValidateOnLocations(curPos, OccupiedCoordinate);
            ValidateOnUsers(curPos, OccupiedCoordinate);
            // Only this check's result can stop validation early; the earlier checks just add
            // coordinates to the shared list.
            bool used = ValidateOnMissingMap(curPos, OccupiedCoordinate);

            // Если под полем не показывается карта, то возможность постройки бесполезна и не показывается
            if (!used)
            {
                CanBuild.Set(false);
                return;
            }

            bool canBuild = true;
            var minPos = CityPositionExtensions.GetMinSectorPos(curPos);

            // Building is refused only when the centre position itself is occupied; other occupied
            // cells just disable their tiles.
            for (int i = 0; i < OccupiedCoordinate.Count; i++)
            {
                var pos = OccupiedCoordinate[i];
                if (curPos == pos)
                {
                    canBuild = false;
                }

                // The user's own position is left shown as free unless it is also the centre. If p
                // is both the user's position and curPos, its tile is disabled and canBuild is
                // false.
                if (_userPosition != pos || curPos == pos)
                {
                    // Subtracting the sector's minimum position turns the map coordinate into a
                    // tile offset inside the preview.
                    GetInsideTile(pos - minPos).Set(false);
                }
            }

            CanBuild.Set(canBuild);
        }

        protected override MapPosStruct GetMinPos(MapPosStruct curPos)
        {
            return CityPositionExtensions.GetMinSectorPos(curPos);
        }

        static void ValidateOnLocations(MapPosStruct curPos, List<MapPosStruct> result)
        {
            AppModel.LocationNotes.ValidateSectorPosV2(curPos, result);
        }

        public void OnApplyClick()
        {
            using (var user = AppModel.ReadUser())
            {
                // Each check returns early, so the popup opens only when both pass.
                if (!TeleportHelper.CheckTeleportationAvailability(user)) return;
                
                if (!TeleportHelper.CheckTeleportTimeLimitAvailability(user, isDirectedTeleportType:true)) return;
                
                var gm = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
                // The popup calls the global map's sector teleport handler with the currently
                // selected position.
                AppViewModel.Popups.Open(PopupType.TeleportActionPopup, new BaseTeleportActionPopupContext.State
                {
                    Position = CurrentPosition.GetPos(),
                    OnUseTeleport = gm.OnSectorTeleportClick,
                    IsDirectTeleport = true,
                });
            }
        }
    }
}
