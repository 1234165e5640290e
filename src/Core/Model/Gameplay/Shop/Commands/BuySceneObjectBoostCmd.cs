/*
 * Provides the boost logic shared by scene objects under construction. Validate rejects a missing
 * object id, an object that is not in progress, a broken or non-boostable building and an
 * unaffordable paid boost. PreEdit saves the prior times and InstantFinish flag, then either
 * finishes now or shifts the whole construction window earlier by a black-market item's seconds.
 * Undo restores those saved values. Subclasses supply the target through FillInput and the
 * reminder handling through the two abstract notification methods, which both PreEdit and Undo
 * call.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using System;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public abstract class BuySceneObjectBoostCmd : BuyBoostCmd
    {
        /// <summary>
        /// Start and finish times captured by PreEdit for Undo; set only when the requested level
        /// matched the next level.
        /// </summary>
        protected DateTime PrevFinishTime;
        protected DateTime PrevStartTime;
        protected UserRef<SceneObject> SceneObjectRef;

        /// <summary>
        /// InstantFinish as it was before PreEdit; Undo restores it whether or not the times were
        /// changed.
        /// </summary>
        bool _prevInstantFinish;

        protected BuySceneObjectBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId) : base(blackMarketItemId)
        {
            SceneObjectRef = sceneObjectRef;
        }

        protected override void Validate(UserReadGuard user, BuyBoostCmd.Input input)
        {
            base.Validate(user, input);

            if (!input.ObjectId.HasValue)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
            }

            var sceneObject = SceneObjectRef.Get(user);
            if (sceneObject == null || !sceneObject.InProgress)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
            }

            if (sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken)
            {
                throw new ClientLogicException(ErrorCode.Boost_CannotBoostBrokenBuilding, "Can not boost broken building");
            }

            if (sceneObject.Type.BuildingInfo != null && sceneObject.Type.BuildingInfo.BoostIsNotAllowed)
            {
                throw new ClientLogicException(ErrorCode.Boost_CannotBoostBuilding, "Can not boost broken building");
            }

            // Only a paid boost with a price is checked against resources; a black-market item
            // purchase skips this.
            if (input.BlackMarketItemId == null && input.Price != null && !user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected abstract void ScheduleLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject);

        protected abstract void CancelLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject);

        protected override void PreEdit(UserEditGuard user, BuyBoostCmd.Input input)
        {
            SceneObject sceneObject = SceneObjectRef.Get(user);

            _prevInstantFinish = sceneObject.ConstructionInfo.InstantFinish;

            // Times are changed only when the request targets exactly the next level. If the level
            // differs, only the saved flag and the base edit take effect.
            if (input.RequestedObjectLevel.HasValue && input.RequestedObjectLevel.Value == sceneObject.Level + 1)
            {
                // Both times must be set here, because Value on an unset nullable throws
                // InvalidOperationException.
                PrevFinishTime = sceneObject.ConstructionInfo.ConstructionFinishTime.Value;
                PrevStartTime = sceneObject.ConstructionInfo.ConstructionStartTime.Value;

                // Without a black-market item the boost is a full instant finish.
                if (Item == null)
                {
                    sceneObject.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    sceneObject.ConstructionInfo.InstantFinish = true;
                    CancelLocalNotification(input, sceneObject);
                }
                else
                {
                    // Example: finish 12:00, start 10:00, item worth 1800 seconds and now 11:00
                    // gives finish 11:30 and start 09:30, keeping the two-hour duration. If now
                    // were 11:45, the shifted finish would not be later, so the object finishes
                    // now instead.
                    var finishTime = PrevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);

                    if (finishTime > user.Normalization.Time)
                    {
                        sceneObject.ConstructionInfo.ConstructionFinishTime = finishTime;
                        sceneObject.ConstructionInfo.ConstructionStartTime = PrevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                        ScheduleLocalNotification(input, sceneObject);
                    }
                    else
                    {
                        sceneObject.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                        sceneObject.ConstructionInfo.InstantFinish = true;
                        CancelLocalNotification(input, sceneObject);
                    }
                }
            }

            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditGuard user, BuyBoostCmd.Input input)
        {
            SceneObject sceneObject = SceneObjectRef.Get(user);

            if (input.RequestedObjectLevel.HasValue && input.RequestedObjectLevel.Value == sceneObject.Level + 1)
            {
                sceneObject.ConstructionInfo.ConstructionFinishTime = PrevFinishTime;
                sceneObject.ConstructionInfo.ConstructionStartTime = PrevStartTime;
            }
            sceneObject.ConstructionInfo.InstantFinish = _prevInstantFinish;
            // Cancelling and then scheduling rebuilds the reminder from the restored finish time,
            // or leaves none if that time is unset.
            CancelLocalNotification(input, sceneObject);
            ScheduleLocalNotification(input, sceneObject);

            return base.Undo(user, input);
        }

    }
}
