/*
 * Finishes either a repair or a level-up of a building. A repair of a broken building only clears
 * its timers and broken flag. A level-up runs the base level increment and then notifications,
 * stats, experience, local storage setup, quests and global events. In both cases acceleration,
 * workers, buying and the sector's building-finished event are refreshed at the end.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Completions;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventBuildingFinished : NEventConstruction
    {
        private readonly SceneObject _building;

        public NEventBuildingFinished(SceneObject building, DateTime finishTime)
            : base(building, finishTime)
        {
            _building = building;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            // The repair path does not call the base, so the level does not change.
            if (_building.Type.BuildingInfo.CanBeBroken && _building.Level > 0 && _building.BuildingInfo.Broken)
            {
                _building.ConstructionInfo.ConstructionStartTime = null;
                _building.ConstructionInfo.ConstructionFinishTime = null;
                _building.BuildingInfo.Broken = false;
                _building.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            }
            else
            {
                // The base increments the level, so every Level read below sees the new level.
                base.PostProcess(user, fromTime);

                // An instant finish skips the completion graphics and notification; the flag is
                // then reset for the next construction.
                if (_building.ConstructionInfo.InstantFinish)
                {
                    _building.GraphicsInfo.ShowCompleted = false;
                }
                else
                {
                    _building.GraphicsInfo.ShowCompleted = true;
                    user.Notifications.BuildingCompleted(_building, Time);
                }
                _building.ConstructionInfo.InstantFinish = false;

                bool notApplyBonusForBuilding = _building.Type.BuildingInfo != null && _building.Type.BuildingInfo.NotApplyBonusForBuilding;
                // No stats or experience are given for types flagged to get no bonus or for types
                // the user has deleted before.
                bool isDeletedByUserBuilding = user.Sector.BuildingsDeletedByUserTypeIds != null && user.Sector.BuildingsDeletedByUserTypeIds.Contains(_building.TypeId);
                if (!notApplyBonusForBuilding && !isDeletedByUserBuilding)
                {
                    user.Stats.ObjectFinished(_building);
                    user.Experience.AddPointsForObject(_building);
                }

                if (AppModel.Settings.Features.LocalStorage.Enabled)
                {
                    var levelInfo = _building.Type.BuildingInfo.GetLevelInfo(_building.Level);
                    // Creates an empty local storage when the new level first has a local storage
                    // limit, so UpdateLocalStorages can fill it.
                    if (levelInfo.LocalStorageLimit != null && _building.BuildingInfo.LocalStorage == null)
                    {
                        _building.BuildingInfo.LocalStorage = new Resources();
                    }
                }

                QuestCompletionByBuilding.TryComplete(user, _building.TypeId, _building.GraphicsInfo.SlotId, _building.Level);
                user.GlobalEvents.BuildingFinished(_building);
            }
            

            user.ConstructionData.UpdateAcceleration(user, Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
            user.Sector.OnBuildingFinished.Enqueue(_building);
        }
    }
}
