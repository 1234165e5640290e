/*
 * Activates owned copies of one black-market item type: either a given count or, for chest items,
 * every owned copy. Validate checks ownership and the static type and fixes the count. PreEdit
 * applies the activation locally and removes that many owned items, keeping both results in
 * fields. Edit reconciles that local state with the server's Output (item count, boost end time
 * and chest gems). Undo puts the removed items back and reverses the activation. The fields set in
 * Validate and PreEdit are read by the later methods, so those two must run first.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class ActivateBlackMarketItemCmd : UserEditCmd<ActivateBlackMarketItemCmd.Input, ActivateBlackMarketItemCmd.Output>
    {
        /// <summary>
        /// Request payload; the constructors always set Count, and ActivateAll makes Validate
        /// ignore it.
        /// </summary>
        public class Input
        {
            [JsonAttribute("i")]
            public int TypeId;
            [JsonAttribute("l")]
            public bool ActivateAll;
            [JsonAttribute("c")]
            public int? Count;
        }

        public class Output
        {
            [JsonAttribute("a")]
            public int? Count;
            [JsonAttribute("b")]
            public MininBoostActivationResult MininBoostActivationResult;
            [JsonAttribute("c")]
            public ChestActivationResult ChestActivationResult;
            [JsonAttribute("f")]
            public UserPrize StaticBonusPackActivationResult;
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

        private BlackMarketItem _itemType;
        /// <summary>
        /// Owned items taken out in PreEdit, one per activated copy; Undo adds exactly these
        /// entries back.
        /// </summary>
        private List<UserBmiData> _removedItems;
        /// <summary>
        /// Local activation result from PreEdit; Undo reverses it and reads its reward state for
        /// the level-up flag.
        /// </summary>
        private ItemUndoState _activationState;
        private int _countToActivate;

        public ActivateBlackMarketItemCmd(int typeId, int count = 1) : this(typeId, false, count) { }

        public ActivateBlackMarketItemCmd(int typeId, bool activateAll) : this(typeId, activateAll, 1) { }

        public ActivateBlackMarketItemCmd(int typeId, bool activateAll, int count)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.ActivateItem", new Input() { TypeId = typeId, ActivateAll = activateAll, Count = count });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.BlackMarket.HasItems(input.TypeId))
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "Threre is no item with such id");
            }
            _itemType = StaticData.Current.BlackMarketData.GetType(input.TypeId);
            if (_itemType == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find item type");
            }

            if (input.ActivateAll && _itemType.ChestData == null)
            {
                throw new System.NotSupportedException("ActivateAll supported only for gems");
            }

            // With ActivateAll the count becomes every owned copy, so the check below then fails
            // only when none are owned. Otherwise a Count of zero or less, or more than owned
            // (e.g. 5 requested with 3 owned), is rejected.
            _countToActivate = !input.ActivateAll ? input.Count.Value : user.BlackMarket.GetItemsCount(input.TypeId);

            var userItemCount = user.BlackMarket.GetItemsCount(input.TypeId);
            if (userItemCount < _countToActivate || _countToActivate <= 0)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotActivateBoughtItem, "Item not found");
            }
        }
        
        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _activationState = user.BlackMarket.ActivateItem(_itemType, _countToActivate);
            _removedItems = new List<UserBmiData>();
            // Removes one owned item per activated copy, recording each so Undo can restore the
            // exact entries.
            for (int i = 0; i < _countToActivate; i++)
            {
                _removedItems.Add(user.BlackMarket.RemoveActiveItem(_itemType.Id));
            }
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Reconciles the local removal with the server's count. With 3 removed and a server
            // Count of 1, realDelta is 2 and two items are added back; with a Count of 5 it is -2
            // and two more are removed. A null Count leaves realDelta null, so neither loop runs.
            if (_removedItems.Count != output.Count)
            {
                int? realDelta = output.Count != null ? _removedItems.Count - output.Count : null;
                if (realDelta > 0)
                {
                    while (realDelta > 0)
                    {
                        user.BlackMarket.AddItem(input.TypeId);
                        realDelta--;
                    }
                }
                else
                {
                    while (realDelta < 0)
                    {
                        user.BlackMarket.RemoveActiveItem(input.TypeId);
                        realDelta++;
                    }
                }
            }
            if (_itemType.ResourcesBoostData != null)
            {
                var boostType = user.BlackMarket.GetBoostType(_itemType);
                var boost = user.ConstructionData.GetMiningBoost(boostType);

                // The boost end time changes only when the server sends one.
                if (output.MininBoostActivationResult.Until != null)
                    boost.Until = output.MininBoostActivationResult.Until.Value;
            }
            if (_itemType.ChestData != null)
            {
                user.Gem.Add(output.ChestActivationResult.Gems);
            }
            user.Notifications.ItemActivated(_itemType, false);
        }

        /// <summary>
        /// After a full refresh only the notification is raised; no local state is patched.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Output output)
        {
            user.Notifications.ItemActivated(_itemType, false);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Removed items are restored before the null check, so they come back even when no
            // activation state was recorded.
            foreach (var removedItem in _removedItems)
            {
                user.BlackMarket.AddItem(removedItem);
            }

            if (_activationState == null)
            {
                return false;
            }

            user.BlackMarket.UndoActivate(_activationState, _countToActivate);

            // Reports whether the reversed activation had produced a level-up.
            return _activationState.RewardState != null && _activationState.RewardState.LevelUp;
        }
    }
}
