/*
 * Base command that starts building a scene object's next level in exchange for resources and
 * construction blocks. Validate prices the step, rejects it when either cost is short and caches
 * both costs. PreEdit then applies the change locally using those cached estimates. Edit takes the
 * Output's id, times and final costs and corrects the difference, and Undo returns exactly what
 * was deducted. Validate must run first, and the same instance must carry the cached values
 * through all later steps.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using System.Linq;
using Assets.Core.Model.Common.Errors;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public abstract class BuildingCmd : BuyCmd
    {
        /// <summary>
        /// Set in Validate and reused by PreEdit, Edit and Undo.
        /// </summary>
        private Resources _price;
        private int _constructionBlockPrice;
        /// <summary>
        /// Earlier value of the discount flag, kept so that Undo can restore it.
        /// </summary>
        private bool _buyedWithDiscount;

        protected BuildingCmd() { }

        protected override void Validate(UserReadGuard user, Input input)
        {
            base.Validate(user, input);

            var type = input.SceneObject;
            // An instant purchase uses the instant price; otherwise the regular price for the next
            // level applies.
            _price = input.BuyInstantly ? user.Shop.GetInstantPrice(type.Type, type.NextLevel) : user.Shop.GetPrice(type.Type, type.NextLevel, true);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought money");
            }
            // Resources are checked first, so when both costs are short, the not-enough-resources
            // error is the one thrown.
            _constructionBlockPrice = user.Shop.GetConstructionBlockPrice(type.Type, type.NextLevel);
            if (user.Invitation.ConstructionBlocks < _constructionBlockPrice)
            {
                throw new ClientLogicException(ErrorCode.Shop_NotEnoughConstructionBlocks, "Not enough construction blocks");
            }
        }


        protected override void PreEdit(UserEditGuard user, Input input)
        {
            base.PreEdit(user, input);

            var sceneObject = input.SceneObject;
            // Created on demand so that the construction period and the started event below have
            // an object to write to.
            if (sceneObject.ConstructionInfo == null)
            {
                sceneObject.ConstructionInfo = new ConstructionObjInfo();
            }

            var availableSlotsCount = user.Sector.GetBuildings(sceneObject.Type.Id, 0).Count();

            user.ConstructionData.SetConstructionPeriod(sceneObject, user.Normalization.Time, input.BuyInstantly, availableSlotsCount);

            sceneObject.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();
            user.Sector.StartUpgrade(sceneObject);

            // Resources and blocks are deducted here using the cached estimates; Edit corrects any
            // difference later.
            user.Resources.Substract(_price);

            user.Invitation.ConstructionBlocks -= _constructionBlockPrice;

            user.Workers.Update();

            user.Buying.Update(true, true);

            // For type 506 the discount flag is consumed: its old value is saved and the flag is
            // cleared, so a later build cannot use it again. Undo puts the old value back.
            if (sceneObject.TypeId == 506)
            {
                _buyedWithDiscount = user.ConstructionData.BuildRobotWithDiscount;
                user.ConstructionData.BuildRobotWithDiscount = false;
            }
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            base.Edit(user, input, output);

            var sceneObject = input.SceneObject;

            sceneObject.Id = output.Id;

            sceneObject.ConstructionInfo.ConstructionStartTime = output.Time;
            sceneObject.ConstructionInfo.ConstructionFinishTime = output.FinishTime;
            sceneObject.ConstructionInfo.InstantFinish = input.BuyInstantly;
            sceneObject.GraphicsInfo.ShowCompleted = false;

            // Adds back the estimate minus the output price; for example, an estimate of 100
            // against an output of 80 adds back 20.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }

            // The same correction for blocks: an estimate of 3 against an output of 2 adds 1, and
            // an output of 4 subtracts 1.
            if (_constructionBlockPrice != output.ConstructionBlockPrice)
            {
                user.Invitation.ConstructionBlocks += _constructionBlockPrice - output.ConstructionBlockPrice;
            }

            user.Workers.Update();

            user.Buying.Update(true, true);

            // A local notification is scheduled only when the output supplies a finish time.
            if (output.FinishTime != null)
            {
                AppModel.LocalNotifications.ScheduleBuilding((int)sceneObject.Id, output.FinishTime.Value);
            }
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            base.Undo(user, input);

            var sceneObject = input.SceneObject;

            // Returns exactly the amounts PreEdit deducted, so it depends on the values cached in
            // Validate.
            user.Resources.Add(_price);
            user.Invitation.ConstructionBlocks += _constructionBlockPrice;

            sceneObject.ConstructionInfo.ConstructionStartTime = null;
            sceneObject.ConstructionInfo.ConstructionFinishTime = null;

            sceneObject.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            user.Workers.Update();

            user.Buying.Update(true, true);

            if (sceneObject.TypeId == 506)
            {
                user.ConstructionData.BuildRobotWithDiscount = _buyedWithDiscount;
            }
            return false;
        }
    }
}
