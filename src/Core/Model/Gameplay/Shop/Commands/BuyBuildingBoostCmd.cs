/*
 * Buys an instant-building boost for a scene object that must be a building. The check runs once,
 * in the constructor, against the user snapshot. FillInput targets the object's next level by its
 * instance Id, and Edit records an alliance-help entry after the base edit. The notification
 * overrides, keyed by that same Id, let the shared PreEdit and Undo move or drop the
 * building-finished reminder.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using System;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyBuildingBoostCmd : BuySceneObjectBoostCmd
    {
        /// <summary>
        /// Throws ArgumentException when the referenced object is not a building, so a wrong
        /// reference fails before the command runs.
        /// </summary>
        public BuyBuildingBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null) : base(sceneObjectRef, blackMarketItemId)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                SceneObject sceneObject = SceneObjectRef.Get(user);
                if (!sceneObject.IsBuilding)
                {
                    throw new ArgumentException("sceneObjectRef");
                }
            }
        }

        protected override void FillInput(UserReadGuard user, BuyBoostCmd.Input input)
        {
            SceneObject sceneObject = SceneObjectRef.Get(user);
            input.TypeId = BoostTypeId.InstantBuilding;
            // The request is for one level above the current one, e.g. 4 for a level 3 building.
            // The base PreEdit changes times only while this still equals Level + 1.
            input.RequestedObjectLevel = sceneObject.Level + 1;
            input.ObjectId = sceneObject.Id;
        }

        protected override void Edit(UserEditGuard user, BuyBoostCmd.Input input, BuyBoostCmd.Output output)
        {
            base.Edit(user, input, output);
            SceneObject sceneObject = SceneObjectRef.Get(user);
            user.Alliance.Help.BuildingBoosted(sceneObject);
        }

        protected override void ScheduleLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject)
        {
            // With no finish time nothing is scheduled. Otherwise the reminder fires at the finish
            // time, which a partial boost has moved earlier.
            if (!sceneObject.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                return;
            }

            DateTime startTime = sceneObject.ConstructionInfo.ConstructionFinishTime.Value;
            AppModel.LocalNotifications.ScheduleBuilding((int) sceneObject.Id, startTime);
        }

        protected override void CancelLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject)
        {
            AppModel.LocalNotifications.CancelBuilding((int) sceneObject.Id);
        }

    }
}
