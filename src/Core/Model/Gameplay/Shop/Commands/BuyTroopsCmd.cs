/*
 * Buys a batch of troops, either as a factory order that takes time or instantly, subject to a
 * daily black-market limit. Validate computes and checks _price, and PreEdit deducts it and adds
 * the order or the troops. Edit reconciles with the server's price and finish time, then updates
 * flags, missions, stats and quests, and schedules a reminder for a newly first order. Undo
 * reverses the order or troops, the daily count and the charge. _price and _firstOrderAdded carry
 * state between these steps.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using System;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyTroopsCmd : BuyCmd
    {
        Resources _price;
        bool _firstOrderAdded;

        /// <summary>
        /// Only troop objects are accepted. TroopsInfo.Count is the batch size used in every step.
        /// </summary>
        public BuyTroopsCmd(SceneObject sceneObject, bool instantBuy = false)
        {
            if (!sceneObject.IsTroops)
            {
                throw new ArgumentException("!IsTroops");
            }

            Init("Buy", new Input {SceneObject = sceneObject, BuyInstantly = instantBuy});
        }

        protected override void Validate(UserReadGuard user, BuyCmd.Input input)
        {
            base.Validate(user, input);

            // Instant purchases stop once today's count reaches the limit; e.g. with a limit of 5
            // and 5 already bought, the sixth fails.
            if (input.BuyInstantly
                && user.BlackMarket.TroopsPurchasesCount
                >= StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit)
            {
                throw new ClientLogicException(ErrorCode.Shop_ObjectLimitReached, "UnitShop Gold Purchase Daily Limit reached");
            }

            SceneObject sceneObject = input.SceneObject;
            if (input.BuyInstantly)
            {
                _price = user.Shop.GetInstantTroopsPrice(sceneObject.Type, sceneObject.TroopsInfo.Count);
            }
            else
            {
                // The regular price is looked up for the next level and then scaled by the batch
                // count.
                _price = user.Shop.GetPrice(sceneObject.Type, sceneObject.Level + 1, true);
                _price.Scale(sceneObject.TroopsInfo.Count);
            }

            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought resources");
            }
        }

        protected override void PreEdit(UserEditGuard user, BuyCmd.Input input)
        {
            base.PreEdit(user, input);

            var sceneObject = input.SceneObject;

            // PreEdit relies on Validate having set _price.
            user.Resources.Substract(_price);

            if (!input.BuyInstantly)
            {
                // AddOrder reports through _firstOrderAdded whether this order became the first of
                // its group. Edit uses that flag to set the finish time and the reminder.
                user.Troops.Factory.AddOrder(sceneObject.Type, sceneObject.TroopsInfo.Count, user.Normalization.Time, out _firstOrderAdded);
            }
            else
            {
                user.Troops.AddTroops(sceneObject.Type.Id, sceneObject.TroopsInfo.Count, AppModel.Settings.Features.HideTroopsToBunker);
                user.BlackMarket.TroopsPurchasesCount ++;
            }
        }

        protected override void Edit(UserEditGuard user, BuyCmd.Input input, BuyCmd.Output output)
        {
            base.Edit(user, input, output);

            var sceneObject = input.SceneObject;
            SceneObjectType sceneObjectType = sceneObject.Type;
            // The group's first order is read on every purchase but used only when
            // _firstOrderAdded is set.
            TroopsOrder order = user.Troops.Factory.GetFirstOrder(sceneObjectType.TroopsInfo.GroupId);

            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }

            if (_firstOrderAdded)
            {
                order.ConstructionInfo.ConstructionFinishTime = output.FinishTime;
            }

            // Each pair of type ids clears one of the faster-build flags once troops of those
            // types are bought.
            if (sceneObject.TypeId == 1 || sceneObject.TypeId == 17) user.ConstructionData.BuildTrooperFaster = false;
            if (sceneObject.TypeId == 2 || sceneObject.TypeId == 18) user.ConstructionData.BuildDogFaster = false;
            if (sceneObject.TypeId == 13 || sceneObject.TypeId == 29) user.ConstructionData.BuildReconFaster = false;

            user.Alliance.Missions.ProcessBuyTroops(sceneObject.TypeId, sceneObject.TroopsInfo.Count);

            // Stats and quests are credited only for instant purchases, whose troops PreEdit
            // already added.
            if (input.BuyInstantly)
            {
                user.Stats.TroopsBuilt(sceneObjectType, sceneObject.TroopsInfo.Count);
                QuestCompletionByTroops.TryComplete(user, (TroopsTypeId)sceneObjectType.Id, sceneObject.TroopsInfo.Count);
            }

            if (_firstOrderAdded)
            {
                // The reminder time is now plus the remaining total time of the group's first
                // order, or just now when that time is null.
                DateTime finishTime = user.Normalization.Time + user.Troops.Factory.GetFirstOrderTotalTimeLeft(sceneObjectType.TroopsInfo.GroupId).GetValueOrDefault();
                AppModel.LocalNotifications.ScheduleTroops((int)order.Id, finishTime);
            }
        }

        protected override bool Undo(UserEditGuard user, BuyCmd.Input input)
        {
            base.Undo(user, input);

            var sceneObject = input.SceneObject;
            SceneObjectType sceneObjectType = sceneObject.Type;

            // Undo mirrors PreEdit's branch: it removes the order, or removes the troops and
            // returns one daily purchase.
            if (!input.BuyInstantly)
            {
                user.Troops.Factory.RemoveOrder(sceneObjectType, sceneObject.TroopsInfo.Count);
            }
            else
            {
                user.Troops.RemoveTroops(sceneObjectType.Id, sceneObject.TroopsInfo.Count, AppModel.Settings.Features.HideTroopsToBunker);
                user.BlackMarket.TroopsPurchasesCount--;
            }
            user.Resources.Add(_price);

            // Returns false instead of the base result.
            return false;
        }

    }
}
