/*
 * Finishes or shortens the upgrade or powdering timer of an inventory item, paid with resources or
 * a black market boost item. The constructor rejects any referenced object that is not an
 * inventory item. FillInput picks the powdering or inventory boost type from the item's
 * destruction flag, and Validate checks that the timer is running and that the chosen payment is
 * available. PreEdit saves the previous times, moves or completes the finish time, adjusts the
 * item notification and then calls the base. Undo restores the saved times and the notification,
 * using PrevStartTime and PrevFinishTime from the base class.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyInventoryBoostCmd: BuySceneObjectBoostCmd
    {
        public BuyInventoryBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null)
            : base(sceneObjectRef, blackMarketItemId)
        {
            // Reads the user state once at construction time to check the object kind, and
            // disposes the read when done.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var obj = SceneObjectRef.Get(user);
                if (!obj.IsInventoryItem)
                {
                    throw new ArgumentException("inventoryItem");
                }
            }
        }

        protected override void FillInput(UserReadGuard user, Input input)
        {
            SceneObject obj = SceneObjectRef.Get(user);
            // A destruction in progress is boosted as powdering; anything else is boosted as an
            // inventory upgrade.
            input.TypeId = obj.ConstructionInfo.IsDestruction
                                  ? BoostTypeId.InstantItemPowdering
                                  : BoostTypeId.InstantInventoryItem;
            input.ObjectId = obj.Id;
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            base.Validate(user, input);

            SceneObject obj = SceneObjectRef.Get(user);

            // Both times must be set because PreEdit reads them with .Value.
            if(obj.ConstructionInfo.ConstructionStartTime == null || obj.ConstructionInfo.ConstructionFinishTime == null)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress,
                                               "Item instant is not in progress");
            }

            if(input.BlackMarketItemId != null)
            {
                // The user must hold the referenced black market item.
                if(!user.BlackMarket.HasItems(input.BlackMarketItemId.Value))
                {
                    throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem,
                                                   "There is no item with such id");
                }
            }
            else
            {
                // The base Validate filled in Price because no item id was given.
                if(!user.Resources.IsEnough(input.Price))
                {
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
                }
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            SceneObject obj = SceneObjectRef.Get(user);

            PrevStartTime = obj.ConstructionInfo.ConstructionStartTime.Value;
            PrevFinishTime = obj.ConstructionInfo.ConstructionFinishTime.Value;
            var prevFinishTime = PrevFinishTime;

            if (input.BlackMarketItemId == null)
            {
                // Paying with resources always completes the item at the normalized current time.
                obj.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                CancelLocalNotification(input, obj);
            }
            else
            {
                // Loaded here from static data by the input id, not from the Item field.
                var blackMarketItem = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId.Value);
                // Example: a finish 600 s after now and a 900 s boost gives 300 s before now, so
                // the item completes now. A 300 s boost would leave the finish 300 s ahead.
                var newFinishTime = prevFinishTime.AddSeconds(-blackMarketItem.BoostData.TimeSeconds);
                if (newFinishTime <= user.Normalization.Time) // complete now
                {
                    obj.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    CancelLocalNotification(input, obj);
                }
                else
                {
                    obj.ConstructionInfo.ConstructionFinishTime = newFinishTime;
                    // The start moves by the same amount so the timer's total length is kept.
                    obj.ConstructionInfo.ConstructionStartTime = obj.ConstructionInfo.ConstructionStartTime.Value.AddSeconds(-blackMarketItem.BoostData.TimeSeconds);
                    ScheduleLocalNotification(input, obj);
                }
            }

            // Set only when the item completes now, not for a partial item boost.
            obj.ConstructionInfo.InstantFinish = obj.ConstructionInfo.ConstructionFinishTime <= user.Normalization.Time;
            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            var obj = SceneObjectRef.Get(user);
            obj.ConstructionInfo.ConstructionStartTime = PrevStartTime;
            obj.ConstructionInfo.ConstructionFinishTime = PrevFinishTime;
            // Cancelling first clears any notification set by PreEdit before one is scheduled for
            // the restored finish time.
            CancelLocalNotification(input, obj);
            ScheduleLocalNotification(input, obj);
            obj.ConstructionInfo.InstantFinish = false;
            return base.Undo(user, input);
        }

        protected override void ScheduleLocalNotification(Input input, SceneObject sceneObject)
        {
            // Nothing is scheduled without a finish time.
            if (sceneObject.ConstructionInfo == null || !sceneObject.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                return;
            }
            
            // Notification ids are the object Id narrowed to int. Cancelling uses the same cast,
            // so both refer to the same entry.
            var id = (int)sceneObject.Id;
            var finishTime = (DateTime)sceneObject.ConstructionInfo.ConstructionFinishTime;
            
            var isPowdering = sceneObject.ConstructionInfo.IsDestruction;

            if (isPowdering)
            {
                AppModel.LocalNotifications.ScheduleInventoryItemPowdered(id, finishTime);
            }
            else
            {
                AppModel.LocalNotifications.ScheduleInventoryItemUpgraded(id, finishTime);
            }
        }

        protected override void CancelLocalNotification(Input input, SceneObject sceneObject)
        {
            AppModel.LocalNotifications.CancelInventory((int)sceneObject.Id);
        }
    }
}
