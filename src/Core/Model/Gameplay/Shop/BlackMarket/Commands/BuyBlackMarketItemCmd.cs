/*
 * Buys copies of one black-market item with user resources, optionally activating them at once.
 * Validate resolves the static item, computes the total price and checks the purchase limit. For
 * inventory-chest items it also reserves distinct storage slots and snapshots the inventory
 * counters. PreEdit charges the price and bumps purchase counters, then grants chest contents,
 * activates the item or adds plain owned copies, recording what it added. Edit applies the
 * server's results (boost end time, chest gems, final price), and Undo uses the recorded state to
 * refund the price and remove what PreEdit granted.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyBlackMarketItemCmd : UserEditCmd<BuyBlackMarketItemCmd.Input, BuyBlackMarketItemCmd.Output>
    {
        /// <summary>
        /// Count is the number of copies bought; it multiplies the price and, for chest items, the
        /// keys and inventory items granted.
        /// </summary>
        public class Input
        {
            [JsonAttribute("i")]
            public int TypeId;
            [JsonAttribute("b")]
            public bool Activate;
            [JsonAttribute("c")]
            public int Count;
        }

        public class Output
        {
            [JsonAttribute("p")]
            public Resources Price;
            [JsonAttribute("r")]
            public ActivateResult ActivateResult;
        }
        
        public class ActivateResult
        {
            [JsonAttribute("b")]
            public MininBoostActivationResult MininBoostActivationResult;
            [JsonAttribute("c")]
            public ChestActivationResult ChestActivationResult;
        }
        
        public class MininBoostActivationResult
        {
            [JsonAttribute("u")]
            public DateTime? Until;
        }

        public class ChestActivationResult
        {
            [JsonAttribute("g")]
            public List<SceneObject> Gems;
        }

        /// <summary>
        /// Per-purchase state for inventory-chest items: the storage slots reserved in Validate and
        /// the ids of inventory items granted in PreEdit. It also holds the user's inventory
        /// counters captured before the purchase, so Undo can restore them.
        /// </summary>
        private class InventoryChestInfo
        {
            public readonly List<int> InventorySlotsIds = new List<int>();
            public readonly List<long> AddedIventoryItemsIds = new List<long>();
            public BlackMarketItem InventoryKey;
            public int ItemsCount;
            public int KeysCount;

            public int InventoryItemsCountToday;
            public int InventoryItemsCount;
            public long NextInventoryItemId;
            public DateTime LastGivenItemTime;
            public int ItemTier;
            public InventoryItemRareness ItemRareness;
        }

        private BlackMarketItem _item;
        private Resources _price;
        /// <summary>
        /// Owned items added by PreEdit: plain copies when not activating, or inventory keys for
        /// chest items; Undo removes them by these references.
        /// </summary>
        private readonly List<UserBmiData> _addedItems;
        private ItemUndoState _activationState;
        private InventoryChestInfo _inventoryChest;

        public BuyBlackMarketItemCmd(int typeId, bool activate = false, int count = 1)
        {
            EventCategory = EventCategory.Shop;
            Init(
                "BlackMarket.BuyItem",
                new Input()
                {
                    TypeId = typeId,
                    Activate = activate,
                    Count = count
                });
            _addedItems = new List<UserBmiData>();
        }

        /// <summary>
        /// Called only for complex items; complex items that are not inventory chests need no
        /// checks here and leave _inventoryChest null.
        /// </summary>
        private void ValidateCompelxItem(UserReadGuard user, BlackMarketItem item, int count)
        {
            if (item.IsInventoryChestItem)
            {
                if (StaticData.Current.InventoryData == null)
                {
                    throw new ClientLogicException("Functionality is disabled for current application!");
                }
                
                _inventoryChest = new InventoryChestInfo();
                var inventoryKeyData = item.InventoryKeyData;
                var inventoryItemData = item.InventoryItemData;
                _inventoryChest.ItemTier = inventoryItemData.RequiredTechnology;
                _inventoryChest.ItemRareness = inventoryItemData.Rareness;
                _inventoryChest.ItemsCount = inventoryItemData.Count;
                _inventoryChest.KeysCount = inventoryKeyData.Count;

                // The key is looked up by the key data's required technology, then by rareness
                // used as an int index; it is the key item granted with each chest.
                _inventoryChest.InventoryKey = StaticData.Current.BlackMarketData.InventoryKeyByTierAndRareness[inventoryKeyData.RequiredTechnology][(int) inventoryKeyData.Rareness];

                // Captured before any edit so UndoComplexItemPurchase can write these counters
                // back exactly.
                _inventoryChest.InventoryItemsCount = user.Inventory.InventoryItemsCount;
                _inventoryChest.InventoryItemsCountToday = user.Inventory.InventoryItemsCountToday;
                _inventoryChest.LastGivenItemTime = user.Inventory.LastGivenItemTime;
                _inventoryChest.NextInventoryItemId = user.Inventory.NextInventoryItemId;


                if (_inventoryChest.InventoryKey == null)
                {
                    throw new ClientLogicException("Inventory key with appropriate tier and rareness is not found!");
                }

                // Reserves one distinct storage slot per granted item across all chests, passing
                // the ids taken so far so that no slot is picked twice. Buying 2 chests with
                // ItemsCount 3 reserves 6 slots, and the purchase is refused if any slot is
                // missing.
                for (int keyIndex = 0; keyIndex < count; keyIndex++)
                {
                    for (int itemIndex = 0; itemIndex < _inventoryChest.ItemsCount; itemIndex++)
                    {
                        var storageSlot = user.Inventory.GetNextUnlockedStorageSlotExcept(_inventoryChest.InventorySlotsIds);
                        if (storageSlot == null)
                        {
                            throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindSlot, "No available storage slots for inventory item");
                        }

                        _inventoryChest.InventorySlotsIds.Add(storageSlot.Id);
                    }    
                }
            }   
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            _item = StaticData.Current.BlackMarketData.GetType(input.TypeId);
            if (_item == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Invalid item type");
            }

            // Total price is the per-copy price times Count, e.g. 50 per copy and Count 3 gives
            // 150; Edit later compares it with the server's price.
            _price = user.Shop.GetBlackMarketItemPrice(_item)*input.Count;

            if (_item.IsComplex)
            {
                ValidateCompelxItem(user, _item, input.Count);
            }

            // Several copies may be bought and activated together only for items with
            // construction-points data; other items accept Activate only with Count 1.
            if (input.Activate && _item.ConstructionPointsData == null && input.Count != 1)
            {
                throw new ClientLogicException("Cannot activate more than 1 item of non-construction data");
            }

            EnsurePurchaseLimit(user, _item, input.Count);
        }
        
        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // Resources are charged before anything is granted; Undo adds the same _price back.
            user.Resources.Substract(_price);

            user.BlackMarket.IncrementResourcePacksIfNeed(_item);
            user.BlackMarket.IncrementPurchaseCount(input.TypeId, input.Count);

            // Complex items go only through ProcessComplexItemPurchase, so PreEdit does not
            // activate them and _activationState stays null.
            if (_item.IsComplex)
            {
                ProcessComplexItemPurchase(user, _item, input.Count);
            }
            else
            {
                if (input.Activate)
                {
                    _activationState = user.BlackMarket.ActivateItem(_item, input.Count);
                }
                else
                {
                    for (int i = 0; i < input.Count; i++)
                    {
                        _addedItems.Add(user.BlackMarket.AddItem(_item));
                    }
                }
            }

            user.Buying.Update(true, false);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            if (input.Activate && _item.ResourcesBoostData != null)
            {
                var boostType = user.BlackMarket.GetBoostType(_item);
                var boost = user.ConstructionData.GetMiningBoost(boostType);

                // An activated boost purchase requires the server to return an end time; a missing
                // one aborts Edit.
                if (output.ActivateResult.MininBoostActivationResult.Until == null)
                {
                    throw new ArgumentException("until time must be not null");
                }

                boost.Until = output.ActivateResult.MininBoostActivationResult.Until.Value;
            }
            
            if (input.Activate && _item.ChestData != null)
            {
                user.Gem.Add(output.ActivateResult.ChestActivationResult.Gems);
            }

            // When the server's price differs from the local one, the difference is added back. A
            // local 150 against a server 120 returns 30, so the net charge matches the server's
            // price.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }

            Notify(user, input);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Output output)
        {
            Notify(user, input);
        }

        /// <summary>
        /// Reverses PreEdit step by step: refund, counter decrements, chest contents, then either
        /// the activation or the added copies.
        /// </summary>
        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Resources.Add(_price);

            user.BlackMarket.DecrementResourcePacksIfNeed(_item);
            user.BlackMarket.DecrementPurchaseCount(input.TypeId, input.Count);
            
            if (_item.IsComplex)
            {
                UndoComplexItemPurchase(user, _item);
            }

            if (input.Activate)
            {
                user.BlackMarket.UndoActivate(_activationState, input.Count);
            }
            else
            {
                foreach (var addedItem in _addedItems)
                {
                    user.BlackMarket.RemoveActiveItem(addedItem);
                }
            }

            user.Buying.Update(true, false);
            
            // Only an activation can report a level-up; plain purchases return false.
            if (_activationState != null)
            {
                return _activationState.RewardState != null && _activationState.RewardState.LevelUp;
            }

            return false;
        }

        private void ProcessComplexItemPurchase(UserEditGuard user, BlackMarketItem item, int count)
        {
            if (item.IsInventoryChestItem)
            {
                var itemsCount = _inventoryChest.ItemsCount;
                var itemTier = _inventoryChest.ItemTier;
                var itemRareness = _inventoryChest.ItemRareness;

                // Each chest grants KeysCount keys and ItemsCount inventory items. Item slots come
                // from the reserved list at chestIteration * itemsCount + itemIteration, so with 3
                // items per chest the second chest's items use slots 3, 4 and 5.
                for (var chestIteration = 0; chestIteration < count; chestIteration++)
                {
                    for (var keyIteration = 0; keyIteration < _inventoryChest.KeysCount; keyIteration++)
                    {
                        _addedItems.Add(user.BlackMarket.AddItem(_inventoryChest.InventoryKey));
                    }

                    for (var itemIteration = 0; itemIteration < itemsCount; itemIteration++)
                    {
                        var storageSlotIndex = chestIteration * itemsCount + itemIteration;
                        var storageSlotId = _inventoryChest.InventorySlotsIds[storageSlotIndex];
                        _inventoryChest.AddedIventoryItemsIds.Add(user.Inventory.GiveInventoryChestItem(itemTier, itemRareness, storageSlotId));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the granted keys and inventory items, then restores the inventory counters
        /// snapshotted in Validate rather than decrementing them.
        /// </summary>
        private void UndoComplexItemPurchase(UserEditGuard user, BlackMarketItem item)
        {
            if (item.IsInventoryChestItem)
            {
                foreach (var addedItem in _addedItems)
                {
                    user.BlackMarket.RemoveActiveItem(addedItem);
                }

                foreach (var addedInventoryItemId in _inventoryChest.AddedIventoryItemsIds)
                {
                    user.Inventory.TryRemoveInventoryItem(addedInventoryItemId);
                }

                user.Inventory.InventoryItemsCount = _inventoryChest.InventoryItemsCount;
                user.Inventory.InventoryItemsCountToday = _inventoryChest.InventoryItemsCountToday;
                user.Inventory.NextInventoryItemId = _inventoryChest.NextInventoryItemId;
                user.Inventory.LastGivenItemTime = _inventoryChest.LastGivenItemTime;
            }
        }

        /// <summary>
        /// Activated purchases raise an activation notification; other purchases raise a purchase
        /// notification.
        /// </summary>
        private void Notify(UserEditGuard user, Input input)
        {
            if (input.Activate)
            {
                user.Notifications.ItemActivated(_item, true);
            }
            else
            {
                user.Notifications.BlackMarketItemBought(_item);
            }
        }

        /// <summary>
        /// A PurchaseLimit below 1 means no limit. Otherwise earlier purchases plus this Count may
        /// not exceed it, so with limit 5, 3 already bought and Count 3, the total of 6 is refused.
        /// </summary>
        private void EnsurePurchaseLimit(UserReadGuard user, BlackMarketItem item, int count)
        {
            if (item.PurchaseLimit < 1)
            {
                return;
            }

            var purchasedCount = user.BlackMarket.GetPurchasedItemsCount(item.Id);
            if (purchasedCount + count > item.PurchaseLimit)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_PurchaseLimitIsReached, "Purchase limit is reached");
            }
        }
    }
}
