/*
 * Shared core for boost purchases: subclasses supply the boost type and target through FillInput,
 * and this class prices or resolves the payment, takes it and reverses it. Validate calls
 * FillInput first, then either looks up a resource price for that type and object or loads the
 * static black market item. PreEdit pays from resources or removes one active black market item,
 * then refreshes construction acceleration, workers and buying at the normalized time. Item and
 * RemovedItem carry instance state from Validate and PreEdit into Undo, so one instance must see
 * the whole sequence.
 */
using System;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public abstract class BuyBoostCmd : UserEditCmd<BuyBoostCmd.Input, BuyBoostCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("t")]
            public BoostTypeId TypeId;

            [JsonAttribute("i")]
            public long? ObjectId;

            [JsonAttribute("l")]
            public int? RequestedObjectLevel;

            [JsonAttribute("r")]
            public int ResourceBoostPercentage;

            [JsonAttribute("a")]
            public bool AutoRenewal;

            [JsonAttribute("b")]
            public int? BlackMarketItemId;

            [JsonAttribute("p")]
            public Resources Price;
        }

        public class Output
        {
            [JsonAttribute("r")]
            public Resources Price;

            [JsonAttribute("u")]
            public DateTime? ResourceBoostUntil;
        }

        /// <summary>
        /// PreEdit takes this entry from the user's black market, and Undo puts it back unchanged.
        /// </summary>
        protected UserBmiData RemovedItem;
        /// <summary>
        /// Validate loads this static item data only when a black market item id is given; it stays
        /// null for resource purchases.
        /// </summary>
        protected BlackMarketItem Item;

        protected abstract void FillInput(UserReadGuard user, Input input);

        protected BuyBoostCmd(int? itemId)
        {
            EventCategory = EventCategory.Shop;
            // ResourceBoostPercentage starts at -1, and BlackMarketItemId is null for a resource
            // purchase.
            Init("BuyBoost", new Input
            {
                ResourceBoostPercentage = -1,
                BlackMarketItemId = itemId
            });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Must run first so TypeId and ObjectId are set before the price lookup.
            FillInput(user, input);            
            if (input.BlackMarketItemId == null)
            {
                input.Price = user.Shop.GetInstantObjectPrice(input.TypeId, input.ObjectId);
            }
            else
            {
                Item = StaticData.Current.BlackMarketData.GetType((int) input.BlackMarketItemId);
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            if (input.BlackMarketItemId == null)
            {
                // Validate filled input.Price on this path.
                user.Resources.Substract(input.Price);
            }
            else
            {
                RemovedItem = user.BlackMarket.RemoveActiveItem(Item.Id);                
            }
            // These refreshes run after payment, and subclasses call this method after their own
            // timer edits so the new times are included.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // When the Output price differs from what was charged, the difference is credited
            // back; for example, 100 charged and 80 reported adds 20.
            if (input.BlackMarketItemId == null && input.Price.NotEquals(output.Price))
            {
                user.Resources.Add(input.Price.Substract(output.Price));
            }
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            if (input.BlackMarketItemId == null)
            {
                user.Resources.Add(input.Price);
            }
            else
            {
                user.BlackMarket.AddItem(RemovedItem);
            }
            // Same refresh as PreEdit, so derived state follows the restored timers and payment.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
            return false;
        }
    }
}
