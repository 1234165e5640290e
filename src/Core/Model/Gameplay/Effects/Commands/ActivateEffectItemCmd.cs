/*
 * Client-side command that uses a bought black-market item to activate its effect on a target user
 * through the server call "EffectManager.ActivateEffectItem". Validate checks that the item is
 * owned and that its static type carries effect data, and keeps that type for the later
 * notifications. PreEdit takes the item out of the user's black market and remembers it, so Undo
 * can put it back. With the server's resulting EffectItem, Edit merges it into the user's effects,
 * refreshes user notes, raises the change event, reports the activation and may schedule an expiry
 * notification.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Effects.Commands
{
    public class ActivateEffectItemCmd : UserEditCmd<ActivateEffectItemCmd.Input, EffectItem>
    {
        /// <summary>
        /// Static type looked up in Validate; Edit and EditOnFullUserRefresh pass it to the
        /// activation notification, so they rely on Validate having stored it first.
        /// </summary>
        private BlackMarketItem _itemType;
        /// <summary>
        /// Items taken out in PreEdit, kept so that Undo can re-add exactly what was removed.
        /// </summary>
        private List<UserBmiData> _removedItems;

        public ActivateEffectItemCmd(int typeId, long targetUserId)
        {
            const string url = "EffectManager.ActivateEffectItem";
            var input = new Input {
                TypeId = typeId,
                TargetUserId = targetUserId,
            };
            Init(url, input);
        }
        
        protected override void Validate(UserReadGuard user, Input input)
        {
            // Ownership is checked before the static lookup, so an unowned id fails with
            // BlackMarket_CannotFindBoughtItem even when its type exists.
            if (!user.BlackMarket.HasItems(input.TypeId))
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem,
                    "Threre is no item with such id");
            }

            _itemType = StaticData.Current.BlackMarketData.GetType(input.TypeId);
            if (_itemType == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find item type");
            }

            var effectData = _itemType.EffectData;
            if (effectData == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_ItemHasNoEffects,
                    "Item has no effects to apply.");
            }
        }

        /// <summary>
        /// Schedules a local notification at ActiveState.Until, keyed by the effect type cast to
        /// int; effects without an active state, or whose state order is not Active, are skipped.
        /// </summary>
        private void ScheduleEffectExpirationNotification(EffectItem effect)
        {
            // don't have active state on this moment. Only fresh item from server.
            if (effect.ActiveState == null || effect.ActiveState.StateOrderId != StateEffectOrderId.Active)
                return;
            AppModel.LocalNotifications.ScheduleEffectExpiringNotification((int)effect.TypeId, effect.ActiveState.Until);
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // The removed item is recorded at the moment of removal so Undo can return the same
            // object.
            _removedItems = new List<UserBmiData> {
                user.BlackMarket.RemoveActiveItem(input.TypeId)
            };
        }

        protected override void Edit(UserEditGuard user, Input input, EffectItem output)
        {
            // An entry with the same type, owner and target takes the server's active and next
            // states and loses its finished state; otherwise the returned object is added.
            user.Effect.AddOrMergeEffect(output);
            // Notes are rebuilt from the whole effect list after the merge, so they include the
            // new effect.
            AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);
            user.Effect.OnEffectsChanged.Enqueue();
            
            user.Notifications.ItemActivated(_itemType, false);
            ScheduleEffectExpirationNotification(output);
        }

        /// <summary>
        /// Same follow-up as Edit, but AddOrMergeEffect is not called: the output is not merged,
        /// only notes, the change event, the activation notice and the expiry notification run.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, EffectItem output)
        {
            AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);
            
            user.Effect.OnEffectsChanged.Enqueue();
            
            user.Notifications.ItemActivated(_itemType, false);
            ScheduleEffectExpirationNotification(output);
        }

        /// <summary>
        /// Re-adds every item taken in PreEdit and reports the rollback as done by returning true.
        /// </summary>
        protected override bool Undo(UserEditGuard user, Input input)
        {
            foreach (var removedItem in _removedItems)
            {
                user.BlackMarket.AddItem(removedItem);
            }

            return true;
        }

        public class Input
        {
            /// <summary>
            /// Serialized under the short keys "i" and "t"; TargetUserId is sent as given and
            /// Validate does not check it.
            /// </summary>
            [JsonAttribute("i")] public int TypeId;
            [JsonAttribute("t")] public long TargetUserId;
        }
    }
}
