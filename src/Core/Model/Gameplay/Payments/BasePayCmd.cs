/*
 * Base for payment commands: it sends store purchases to the game server, then credits the user
 * locally and raises notifications. Before the edit, it adds up promotion gold for any pack whose
 * product is among the purchases and stores the sum in AdditionalBonus. After the reply, the
 * returned account is applied. Then each purchase is paired with the server's result at the same
 * index, and only successful ones add gold, black market items and blue light points. A server
 * fault raises an error dialog, and answering it restarts login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Payments;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.ViewModel;
using Json;
using AppModel = Assets.Core.ViewModel.AppViewModel;

namespace Assets.Core.Model.Gameplay.Payments
{
    public abstract class BasePayCmd<TIn> : UserEditCmd<TIn, BasePayCmd<TIn>.Output>
    {
        /// <summary>
        /// Set once by the constructor. Derived constructors build their request from it, and every
        /// bonus check and the crediting loop read it; the loop reads it in the same order as
        /// Output.Results.
        /// </summary>
        protected readonly List<Purchase> Purchases;

        /// <summary>
        /// Written in PreEdit and used as the starting total in EditOnFullUserRefresh, so both must
        /// run on the same instance in that order.
        /// </summary>
        protected long AdditionalBonus;

        protected BasePayCmd(List<Purchase> purchases)
        {
            EventCategory = EventCategory.Bank;
            Purchases = purchases;
        }

        protected override void PreEdit(UserEditGuard user, TIn input)
        {
            base.PreEdit(user, input);
            // Each source gives 0 unless a purchased product matches its pack; e.g. a
            // first-deposit prize of 200 gold plus a trigger pack of 100 gives 300.
            AdditionalBonus = GetAggressivePacksBonus(user) +
                              GetGiftDiscountBonus(user) + 
                              GetTriggerPackBonus(user);
        }

        protected override void Edit(UserEditGuard user, TIn input, Output output)
        {
            user.Resources.UpdateAccount(output.Account);

            EditOnFullUserRefresh(user, input, output);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, TIn input, Output output)
        {
            // The promotion bonus is counted even when every purchase failed; e.g. a bonus of 50
            // plus one successful product of 100 + 20 bonus gold gives 170.
            long totalPurchaseAmount = AdditionalBonus;
            var blueLightPointsToAdd = 0d;
            // Points are gathered only when a blue light is active at this moment.
            var hasActiveBlueLight = user.Bluelight.GetActive() != null;

            var blackMarketItemsPurchased = new List<BlackMarketItem>();
            for (var i = 0; i < Purchases.Count; i++)
            {
                // Results is matched to Purchases by position, so it needs at least one entry per
                // purchase. Failed validations add nothing and are not logged.
                if (output.Results[i] != PurchaseValidationResult.Success)
                {
                    continue;
                }

                var purchase = Purchases[i];
                var purchaseAmount = GetBlackMoneyCountByProduct(purchase);
                totalPurchaseAmount += purchaseAmount;

                var blackmarketItem = GetBlackMarketItemByProduct(purchase);
                if (blackmarketItem != null)
                {
                    blackMarketItemsPurchased.Add(blackmarketItem);
                }

                if (hasActiveBlueLight)
                {
                    blueLightPointsToAdd += GetBlueLightPointsPerPurchase(user, purchase.ProductId);
                }

                // Logs the product's own gold, without the promotion bonus.
                AppModel.Social.Facebook.TrackingManager.LogPurchase(user.RawSocialData.SocialId, purchase.ProductId, purchaseAmount);
            }

            // Only one notification is raised: the blue light one carries the gold total when
            // points were earned, otherwise gold alone is shown if any was granted.
            if (blueLightPointsToAdd > 0)
            {
                user.Notifications.BlueLightAdded((int) totalPurchaseAmount, blueLightPointsToAdd);
            }
            else if (totalPurchaseAmount > 0)
            {
                user.Notifications.GoldMoneyAdded((int) totalPurchaseAmount);
            }

            if (blackMarketItemsPurchased.Count > 0)
            {
                foreach (var blackMarketItem in blackMarketItemsPurchased)
                {
                    user.Notifications.BlackMarketItemBought(blackMarketItem);
                }
            }
        }

        /// <summary>
        /// Finds the product by exact id and converts its price Amount into points; a null catalog
        /// or an unknown id gives 0.
        /// </summary>
        private double GetBlueLightPointsPerPurchase(UserReadGuard user, string productId)
        {
            if (AppModel.Payments.Products == null)
            {
                return 0;
            }

            var product = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId.Equals(productId));
            return product == null ? 0 : user.Bluelight.GetPointByPrice(product.Amount);
        }

        protected override void HandleError(FaultDto faultDto)
        {
            var evt = new GlobalEventGameCmdError();
            evt.Command = this;
            evt.Message = AppModel.Errors.GetMessage(faultDto, ErrorSource.GameCommand);
            evt.Buttons = ErrorDialogResult.Relogin;
            // Runs when the player answers the dialog: fault code -100 restarts with interaction
            // required, while a null fault or any other code uses the default option.
            evt.ResultProcessingAction = result =>
            {
                var authOption = faultDto != null && faultDto.Code == -100 ? AuthOption.InteractionRequired : AuthOption.Default;
                AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.With(authOption));
            };
            StaticEvent.DispatchEnqueue(evt);
        }

        /// <summary>
        /// Adds up prize gold of unfinished first-deposit quests whose discount pack product was
        /// bought, matched case-insensitively. Quests missing locally or without a pack are
        /// skipped.
        /// </summary>
        private long GetAggressivePacksBonus(UserReadGuard user)
        {
            var states = user.Quests.GetFirstDepositStates();
            if (states.Count == 0)
            {
                return 0;
            }

            double acc = 0f;
            foreach (var state in states)
            {
                if (state.StateId == QuestStateId.Completed)
                {
                    continue;
                }

                // find matching depositDiscount
                var quest = user.Quests[state.QuestId];
                if (quest == null)
                {
                    continue;
                }

                var discount = AppModel.Payments.GetDiscountPackByOs(quest.DepositDiscounts);
                if (discount == null)
                {
                    continue;
                }

                if (!Purchases.Exists(p => string.Compare(p.ProductId, discount.ProductId, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    continue;
                }

                // calculate bonuses and match resources
                var prize = user.Quests.GetBonuses(quest, state, null);
                if (prize.Resources != null)
                {
                    acc += prize.Resources.GoldMoney;
                }
            }

            // The double total is truncated, e.g. 10.5 + 20.7 returns 31.
            return (long) acc;
        }

        /// <summary>
        /// Works like the first-deposit bonus but for the single gift discount state. It returns 0
        /// when that state is absent or completed, or when its pack was not bought.
        /// </summary>
        private long GetGiftDiscountBonus(UserReadGuard user)
        {
            var state = user.GlobalEvents.GiftDiscount;
            if (state == null || state.StateId == QuestStateId.Completed)
            {
                return 0;
            }

            var quest = user.Quests[state.QuestId];
            if (quest == null)
            {
                return 0;
            }

            var discount = AppModel.Payments.GetDiscountPackByOs(state.DiscountItems);
            if (discount == null)
            {
                return 0;
            }

            if (Purchases.Exists(p => string.Compare(p.ProductId, discount.ProductId, StringComparison.OrdinalIgnoreCase) == 0))
            {
                var prize = user.Quests.GetBonuses(quest, state, null);
                if (prize != null && prize.Resources != null)
                {
                    return (long) prize.Resources.GoldMoney;
                }
            }

            return 0;
        }

        /// <summary>
        /// Links the active promotion's pack to a catalog product through PricePackId and EntityId.
        /// If that product was bought, it adds the primary, secondary and custom prize gold, e.g.
        /// 100 + none + 25 = 125.
        /// </summary>
        private long GetTriggerPackBonus(UserReadGuard user)
        {
            var activePromotion = user.Triggers.GetActivePromotion();
            if (activePromotion == null)
            {
                return 0;
            }

            var pack = AppModel.Triggers.GetPackById(activePromotion.TriggerPackId);
            if (pack == null)
            {
                return 0;
            }

            var product = AppModel.Payments.Products.FirstOrDefault(p => p.EntityId == pack.PricePackId);
            if (product == null)
            {
                return 0;
            }

            if (!Purchases.Exists(p => string.Compare(p.ProductId, product.ProductId, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return 0;
            }

            double acc = 0;
            var primary = pack.PrimaryUserPrize == null ? null : pack.PrimaryUserPrize.Resources;
            var secondary = pack.SecondaryUserPrize == null ? null : pack.SecondaryUserPrize.Resources;
            var custom = activePromotion.CustomPrize == null ? null : activePromotion.CustomPrize.Resources;

            if (primary != null)
            {
                acc += primary.GoldMoney;
            }
            if (secondary != null)
            {
                acc += secondary.GoldMoney;
            }
            if (custom != null)
            {
                acc += custom.GoldMoney;
            }

            return (long) acc;
        }

        /// <summary>
        /// Catalog GoldMoney plus GoldMoneyBonus, e.g. 500 + 50 = 550; an unknown id gives 0.
        /// </summary>
        private static long GetBlackMoneyCountByProduct(Purchase purchase)
        {
            long purchaseCount = 0;

            var iapProduct = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId == purchase.ProductId);
            if (iapProduct != null)
            {
                purchaseCount += iapProduct.GoldMoney + iapProduct.GoldMoneyBonus;
            }

            return purchaseCount;
        }

        /// <summary>
        /// EntityId 0 means no linked black market item, so null is returned and nothing is
        /// notified.
        /// </summary>
        private static BlackMarketItem GetBlackMarketItemByProduct(Purchase purchase)
        {
            var product = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId == purchase.ProductId);
            if (product == null || product.EntityId == 0)
            {
                return null;
            }

            return StaticData.Current.BlackMarketData.GetType(product.EntityId);
        }

        /// <summary>
        /// Server reply with the updated account and one validation result per purchase, read by
        /// index.
        /// </summary>
        public class Output
        {
            [JsonAttribute("a")]
            public UserAccount Account;

            [JsonAttribute("r")]
            public PurchaseValidationResult[] Results;
        }
    }
}
