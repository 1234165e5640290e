/*
 * Previews moving the user's sector to another map position. Initialize sets the sector skin image
 * and a size of 3, and it records the user's position, which Refresh keeps current. For each
 * candidate position, ValidatePosition collects occupied coordinates from several validators into
 * OccupiedCoordinate. It then switches off the inside tiles those coordinates cover and sets
 * CanBuild. OnApplyClick checks teleport availability and opens the teleport popup aimed at the
 * chosen position.
 */
namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
    using System.Collections.Generic;
    using Assets.Core.Model;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Alliances.Cities;
    using Assets.Core.Model.Gameplay.Map;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.ViewModel.Common.Navigation;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
    using Assets.Mobile.ViewModel.Base.Helpers;
    using Assets.Mobile.ViewModel.Base.Managers;
    using Assets.Mobile.ViewModel.Base.Popups;


    public class SectorsTransferContext : BaseTransferContext
    {
        /// <summary>
        /// The user's current map position; an occupied cell equal to it does not disable its tile
        /// unless it is also the candidate position.
        /// </summary>
        private MapPos _userPosition;

        public SectorsTransferContext()
        {
        }

        protected override void Initialize(UserReadGuard user)
        {
            // The skin comes from the user's own notes, looked up by user id.
            int userSectorSkin = GlobalMapSectorsHelper.GetSectorFullSkinId(user, AppModel.UserNotes[user.Id]);

            GlobalMapImageProperty.Set(userSectorSkin);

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
            // _userPosition is updated after base.Refresh has run.
            base.Refresh(user);

            _userPosition = user.MapPos;
        }

        protected override void ValidatePosition(MapPosStruct curPos)
        {
            // The validators append to this list, so it is emptied before each check.
            OccupiedCoordinate.Clear();

            // Every inside tile is first enabled; the loop below then disables only the occupied
            // ones.
            UpdateInsideTiles(true);

            CurrentPosition.Set(curPos);

            ValidateOnPossibilityMap(curPos, OccupiedCoordinate);
            ValidateOnLocations(curPos, OccupiedCoordinate);
            ValidateOnUsers(curPos, OccupiedCoordinate);

            // A failed missing-map check ends here with CanBuild false, and the occupied tiles are
            // not switched off.
            bool validate = ValidateOnMissingMap(curPos, OccupiedCoordinate);

            if (validate == false)
            {
                CanBuild.Set(false);
                return;
            }

            var canBuild = true;
            MapPosStruct minPos = curPos.GetMinSectorPos();

            // Building is blocked only when the candidate position itself is occupied. For
            // example, if the list holds the user's current position P and curPos differs from P,
            // P's tile stays enabled and canBuild is unaffected.
            for (var i = 0; i < OccupiedCoordinate.Count; i++)
            {
                MapPosStruct pos = OccupiedCoordinate[i];

                if (curPos == pos)
                {
                    canBuild = false;
                }

                if (_userPosition != pos || curPos == pos)
                {
                    // Tiles are addressed by offset from the sector's minimum position.
                    GetInsideTile(pos - minPos).Set(false);
                }
            }

            CanBuild.Set(canBuild);
        }

        protected override MapPosStruct GetMinPos(MapPosStruct curPos)
        {
            return curPos.GetMinSectorPos();
        }

        private static void ValidateOnLocations(MapPosStruct curPos, List<MapPosStruct> result)
        {
            AppModel.LocationNotes.ValidateSectorPosV2(curPos, result);
        }

        public void OnApplyClick()
        {
            using (UserReadGuard user = AppModel.ReadUser())
            {
                // Nothing opens if teleportation or its time limit check fails.
                if (!TeleportHelper.CheckTeleportationAvailability(user) || !TeleportHelper.CheckTeleportTimeLimitAvailability(user, true))
                {
                    return;
                }

                var globalMap = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;

                PopupManager popups = AppViewModel.Popups;
                // A direct teleport to CurrentPosition, whose confirm callback is the global map's
                // sector teleport handler.
                var popupState = new BaseTeleportActionPopupContext.State
                {
                    Position = CurrentPosition.GetPos(),
                    IsDirectTeleport = true,
                    OnUseTeleport = globalMap.OnSectorTeleportClick
                };

                popups.Open(PopupType.TeleportActionPopup, popupState);
            }
        }
    }
}
