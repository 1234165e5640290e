/*
 * Boosts research of a technology scene object, which the constructor checks is a technology.
 * Unlike the building boost, the request and the research reminders use the technology's TypeId.
 * The next level is requested so that the shared PreEdit applies the time change.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using System;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyTechnologyBoostCmd : BuySceneObjectBoostCmd
    {
        /// <summary>
        /// Throws ArgumentException for any object that is not a technology.
        /// </summary>
        public BuyTechnologyBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null) : base(sceneObjectRef, blackMarketItemId)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                SceneObject sceneObject = SceneObjectRef.Get(user);
                if (!sceneObject.IsTechnology)
                {
                    throw new ArgumentException("sceneObjectRef");
                }
            }
        }

        protected override void FillInput(UserReadGuard user, BuyBoostCmd.Input input)
        {
            SceneObject sceneObject = SceneObjectRef.Get(user);
            input.TypeId = BoostTypeId.InstantTechnology;
            input.RequestedObjectLevel = sceneObject.Level + 1;
            input.ObjectId = sceneObject.TypeId;
        }

        protected override void ScheduleLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject)
        {
            // A cleared finish time leaves no reminder; otherwise the reminder fires when research
            // completes.
            if (!sceneObject.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                return;
            }

            DateTime finishTime = sceneObject.ConstructionInfo.ConstructionFinishTime.Value;
            AppModel.LocalNotifications.ScheduleResearch(sceneObject.TypeId, finishTime);
        }

        protected override void CancelLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject)
        {
            AppModel.LocalNotifications.CancelResearch(sceneObject.TypeId);
        }
    }
}
