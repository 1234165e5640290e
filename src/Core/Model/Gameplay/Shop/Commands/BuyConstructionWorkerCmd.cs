/*
 * Buys one more permanent construction worker. Validate rejects the purchase at the worker limit
 * or when resources fall short, pricing the worker by the current worker count. PreEdit pays and
 * increments the count. Unless settings keep workers separate, it also drops the earliest
 * additional worker if the combined total now exceeds the maximum. Undo reverses the payment and
 * the count and reinserts any dropped entry at the front, while Edit credits back any difference
 * between the charged and reported price.
 */
using System;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyConstructionWorkerCmd : UserEditCmd<BuyConstructionWorkerCmd.Output>
    {
        public class Output
        {
            [Json.JsonAttribute("r")]
            public Resources Price;
        }

        /// <summary>
        /// Set in Validate and reused unchanged by PreEdit, Edit and Undo.
        /// </summary>
        private Resources _price;
        /// <summary>
        /// Expiry of the additional worker removed in PreEdit. It stays null when none was removed,
        /// so Undo inserts nothing.
        /// </summary>
        private DateTime? _removedWorker;

        public BuyConstructionWorkerCmd()
        {
            EventCategory = EventCategory.Shop;

            Init("BuyConstructionWorker");
        }

        protected override void Validate(UserReadGuard user)
        {
            if (user.Workers.MaxWorkersCountReached())
            {
                throw new ClientLogicException(ErrorCode.Shop_ConstructionWorkersCountLimitReached, "Construction workers count limit reached");
            }

            // Priced by the count before this purchase, which gives the next worker's price.
            _price = StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought resources");
            }
        }

        protected override void PreEdit(UserEditGuard user)
        {
            user.Resources.Substract(_price);
            user.ConstructionData.ConstructionWorkersCount++;

            if (!AppModel.Settings.Features.Shop.SeparatedConstructionWorkers)
            {
                // Runs after the increment so the new worker counts toward the total.
                CheckConstructionWorkersExceedLimit(user);
            }

            user.Workers.Update();
        }

        protected override void Edit(UserEditGuard user, Output output)
        {
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }
        }

        protected override bool Undo(UserEditGuard user)
        {
            user.Resources.Add(_price);
            user.ConstructionData.ConstructionWorkersCount--;

            if (_removedWorker.HasValue && !AppModel.Settings.Features.Shop.SeparatedConstructionWorkers)
            {
                // Index 0 is where CheckConstructionWorkersExceedLimit took the entry from, so the
                // list order is restored.
                user.ConstructionData.AdditionalWorkersExpireDateTimes.Insert(0, _removedWorker.Value);
            }

            user.Workers.Update();
            return false;
        }

        private void CheckConstructionWorkersExceedLimit(UserEditGuard user)
        {
            var workers = user.ConstructionData.AdditionalWorkersExpireDateTimes;
            var additionalWorkersCount = workers?.Count ?? 0;
            var constructionWorkersCount = user.ConstructionData.ConstructionWorkersCount;
            // Example: with a maximum of 5, 4 permanent workers after the increment and 2
            // additional, the total is 6 > 5, so the first additional entry is removed. With 0
            // additional, nothing is removed.
            var totalCount = additionalWorkersCount + constructionWorkersCount;
            var maxWorkersCount = StaticData.Current.ConstructionData.GetMaxWorkersCount();

            if (additionalWorkersCount > 0 && totalCount > maxWorkersCount)
            {
                _removedWorker = workers[0];
                workers.RemoveAt(0);
            }
        }
    }
}
