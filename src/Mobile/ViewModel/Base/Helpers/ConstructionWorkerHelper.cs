/*
 * Starts the purchase or activation of extra build, research and destroy workers for a user, and
 * lists the worker slots shown in the building shop. A worker type selects one of the user's
 * worker wrappers. BuyAndUseWorker then either activates an owned extra-worker item straight away,
 * or closes the construction availability popup and opens a purchase confirmation whose OK
 * callback runs the buy command. Every command goes through Execute, which attaches the optional
 * error callback before running it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public class ConstructionWorkerHelper
    {
        /// <summary>
        /// BuildWorker takes the implicit value 0, so the values are 0, 1 and 2; GetWorkers maps
        /// any value other than 1 or 2 to the build workers.
        /// </summary>
        public enum WorkerTypes
        {
            BuildWorker,
            ResearchWorker = 1,
            DestroyWorker = 2,
        }

        /// <summary>
        /// Request passed to BuyAndUseWorker: the worker kind, whether an extra-worker item rather
        /// than a regular build worker is wanted, and an optional callback for cancel or failure.
        /// </summary>
        public class State
        {
            public bool IsAdditionalWorker;
            public WorkerTypes WorkerTypeId;
            public Action OnError;

            public State(WorkerTypes typeId, bool isAdditionalWorker)
                : this(typeId, isAdditionalWorker, null)
            {
            }

            public State(WorkerTypes typeId, bool isAdditionalWorker, Action onError)
            {
                WorkerTypeId = typeId;
                IsAdditionalWorker = isAdditionalWorker;
                OnError = onError;
            }
        }

        /// <summary>
        /// Returns the static item data for the first id in the list that the black market static
        /// data resolves. It returns null for a null or empty list or when no id resolves; the user
        /// argument is not read.
        /// </summary>
        public static BlackMarketItem GetAdditionalWorker(UserReadGuard user, List<int> additionalWorkersIds)
        {
            if (additionalWorkersIds.IsNullOrEmpty())
                return null;

            foreach (int id in additionalWorkersIds)
            {
                BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(id);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// An owned extra-worker item of the kind is activated at once. Anything else is bought
        /// after the purchase confirmation: a regular construction worker for its next price, any
        /// other worker as its extra-worker item, bought and activated together. OnError runs when
        /// the command is cancelled or fails.
        /// </summary>
        public static void BuyAndUseWorker(UserReadGuard user, State state)
        {
            var workers = GetWorkers(user, state.WorkerTypeId);
            // Only a regular build worker is bought by price. An additional build worker, and
            // research or destroy workers whatever the flag, take the extra-worker item path
            // below.
            if (state.WorkerTypeId == WorkerTypes.BuildWorker && !state.IsAdditionalWorker)
            {
                // Null once every regular worker is bought.
                var price = workers.GetWorkerNextPrice();
                if (price != null)
                    OnOkAction(new MiniBankPurchaseConfirmationContext.State(price, () => Execute(new BuyConstructionWorkerCmd(), state.OnError)));
                return;
            }

            bool hasItems;
            // Null only for a null or empty id list, in which case nothing happens and OnError is
            // not called.
            var itemId = GetAdditionalWorkerId(user, workers.AdditionalWorkerIds, out hasItems);
            if (itemId == null)
                return;

            if (hasItems)
            {
                Execute(new ActivateBlackMarketItemCmd(itemId.Value), state.OnError);
                return;
            }

            var id = itemId.Value;
            // The buy runs only if the player confirms; the shown price is looked up in the user's
            // shop for the same id.
            OnOkAction(new MiniBankPurchaseConfirmationContext.State(user.Shop.GetBlackMarketItemPrice(id), () => Execute(new BuyBlackMarketItemCmd(id, true), state.OnError)));
        }

        /// <summary>
        /// Reads MaxCount from the wrapper chosen by GetWorkers, so an out-of-range type reports
        /// the build worker maximum.
        /// </summary>
        public static int GetMaxWorkersCount(UserReadGuard user, WorkerTypes typeId)
        {
            return GetWorkers(user, typeId).MaxCount;
        }

        private static BaseWorkerWrapper GetWorkers(UserReadGuard user, WorkerTypes typeId)
        {
            switch (typeId)
            {
                case WorkerTypes.ResearchWorker:
                    return user.Researchers;
                case WorkerTypes.DestroyWorker:
                    return user.InventoryDestroyers;
                default:
                    return user.Workers;
            }
        }

        /// <summary>
        /// The handler is attached before Execute so it is in place when the command runs; a null
        /// callback attaches nothing.
        /// </summary>
        private static void Execute<TIn, TOut>(UserEditCmd<TIn, TOut> cmd, Action onError)
        {
            if (onError != null)
                cmd.IfCancelledOrError(c => onError());
            cmd.Execute();
        }

        /// <summary>
        /// Closes the construction availability popup first, then opens the confirmation with the
        /// given price and OK action.
        /// </summary>
        private static void OnOkAction(MiniBankPurchaseConfirmationContext.State confirmState)
        {
            AppViewModel.Popups.Close(PopupType.ConstructionAvailabilityPopup);
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, confirmState);
        }

        /// <summary>
        /// Scans ids in list order and returns the first one with a positive owned count, setting
        /// hasItems. For example, ids [5, 7] with counts 0 and 2 return 7 with hasItems true, while
        /// counts 0 and 0 return 5 with hasItems false.
        /// </summary>
        private static int? GetAdditionalWorkerId(UserReadGuard user, List<int> additionalWorkersIds, out bool hasItems)
        {
            hasItems = false;

            if (additionalWorkersIds.IsNullOrEmpty())
                return null;

            foreach (int id in additionalWorkersIds)
            {
                int blackMarketItemsCount = user.BlackMarket.GetItemsCount(id);

                if (blackMarketItemsCount <= 0)
                    continue;

                hasItems = true;
                return id;
            }

            return additionalWorkersIds.First();
        }

        /// <summary>
        /// Adds one indexed entry per available build worker (Index 0 to AvailableWorkersCount -
        /// 1). While fewer than MaxCount are available, it also adds one item entry per additional
        /// build worker id from static data. For example, 2 available of a max of 3 with one
        /// extra-worker id gives Index 0, Index 1 and one item entry.
        /// </summary>
        public static IEnumerable<BuildingShopWorkerItemContext.Params> GetWorkers(UserReadGuard user)
        {
            var result = new List<BuildingShopWorkerItemContext.Params>();
            for (int i = 0; i < user.Workers.AvailableWorkersCount; i++)
            {
                result.Add(new BuildingShopWorkerItemContext.Params() { Index = i });
            }

            if (user.Workers.AvailableWorkersCount < user.Workers.MaxCount)
            {
                foreach (var addWorkerId in StaticData.Current.BlackMarketData.AdditionalBuildWorkersIds)
                {
                    result.Add(new BuildingShopWorkerItemContext.Params()
                        {
                            Item = StaticData.Current.BlackMarketData.GetType(addWorkerId)
                        });
                }
            }

            return result;
        }
    }
}
