/*
 * One action-panel slot for an inventory item being processed: either the single upgrading item,
 * or the item that a chosen destroyer worker is powdering. Set stores the slot type and worker
 * index, rejects upgrading with a nonzero index, then refreshes. The overrides supply the base
 * class with the item reference, the display fields, the boost price, the boost form state and the
 * boost command. Refresh also asks the quests for an item that matches the additional worker ids,
 * which enables a button that opens the aggressive packs form.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using System;
using System.Globalization;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelInventoryItemContext :
        ActionPanelBaseHeroContext<SceneObject>,
        ISettableContext2<ActionPanelInventoryItemContext.State>
    {
        public class State
        {
            public InventoryTypes ItemType;
            /// <summary>
            /// Selects the destroyer worker for Powdering; Upgrading accepts only 0.
            /// </summary>
            public int DestroyerIndex;

            public State(InventoryTypes itemType, int destroyerIndex = 0)
            {
                ItemType = itemType;
                DestroyerIndex = destroyerIndex;
            }
        }

        /// <summary>
        /// Exposed as ints through InventoryType, so Upgrading is 0 and Powdering is 1.
        /// </summary>
        public enum InventoryTypes
        {
            Upgrading,
            Powdering
        }
        public readonly IntProperty Rareness = new IntProperty();
        public readonly IntProperty Destroyerindex = new IntProperty();
        public readonly IntProperty InventoryType = new IntProperty();
        public readonly BoolProperty CanBuyAdditionWorker = new BoolProperty();

        /// <summary>
        /// Item id found through the quests for the additional worker ids; null clears
        /// CanBuyAdditionWorker and makes ShowAggresivePacks do nothing.
        /// </summary>
        private int? _requiredItem;

        public void Set(UserReadGuard user, State state)
        {
            InventoryType.Set((int)state.ItemType);
            Destroyerindex.Set(state.DestroyerIndex);

            // An upgrading slot with an index above zero throws before any refresh runs.
            if (InventoryType.Value == (int)InventoryTypes.Upgrading
                && Destroyerindex.Value > 0)
            {
                throw new InvalidOperationException("Not impliment for multiple updating items!");
            }

            Refresh(user);
        }

        public virtual bool IsAvailable(UserReadGuard user)
        {
            return true;
        }

        public override ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            // Null when no item is bound to the slot.
            return !ItemRef.IsNull ? ItemRef.Get(user).ConstructionInfo : null;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Only powdering slots read destroyer workers, so only they listen for destroyer
            // changes.
            if (InventoryType.Value == (int)InventoryTypes.Powdering)
            {
                Subscriber.Enable(user.InventoryDestroyers.OnChanged);
            }

            Subscriber.Enable(user.Inventory.OnInventoryChanged);

            Subscriber.EnableOnNormalized();
        }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

            _requiredItem = user.Quests.GetFirstDepositIntersectionItem(user.InventoryDestroyers.AdditionalWorkerIds);
            CanBuyAdditionWorker.Set(_requiredItem != null);
        }

        protected override UserRef<SceneObject> GetNewItemRef(UserReadGuard user)
        {
            switch ((InventoryTypes)InventoryType.Value)
            {
                case InventoryTypes.Upgrading:
                    return new UserRef<SceneObject>(user, user.Inventory.GetUpgradingInventoryItem());
                case InventoryTypes.Powdering:
                    return DestroyerItemRef(user);
            }

            // An InventoryType value outside the enum gets a default reference.
            return default(UserRef<SceneObject>);
        }

        protected override Resources GetBoostCost(UserReadGuard user)
        {
            return user.Shop.GetInstantObjectBoostPrice(ItemRef.Get(user));
        }

        protected override BoostContext.State GetBoostContex()
        {
            return new BoostContext.State(ItemRef);
        }

        protected override BuyBoostCmd GetBoostCmd(UserRef<SceneObject> sceneObjectRef)
        {
            return new BuyInventoryBoostCmd(ItemRef);
        }

        protected override void SetProperty(UserReadGuard user)
        {
            var item = ItemRef.Get(user);

            if (item == null)
                return;

            InventoryItem.Set(item.TypeId);
            Name.Set(item.Type.Name.Value);
            Rareness.Set((int)item.Type.InventoryItemInfo.Rareness);
            // Level zero shows as empty text; other levels are written with invariant digits.
            Level.Set(item.Level != 0 ? item.Level.ToString(CultureInfo.InvariantCulture) : string.Empty);
        }

        private UserRef<SceneObject> DestroyerItemRef(UserReadGuard user)
        {
            var workers = user.InventoryDestroyers.Workers;
            // Matches only the worker at Destroyerindex, and only while its scene object is an
            // inventory item in progress; otherwise a default reference is returned.
            for (var index = 0; index < workers.Length; index++)
            {
                var worker = user.InventoryDestroyers.Workers[index];
                if (worker.SceneObject != null && worker.SceneObject.InProgress
                    && worker.SceneObject.IsInventoryItem
                    && index == Destroyerindex.Value)
                {
                    return new UserRef<SceneObject>(user, worker.SceneObject);
                }
            }

            return default(UserRef<SceneObject>);
        }

        public override void OpenForm()
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm,
                new UserInfoBaseContext.State(UserInfoBaseContext.Tab.Inventory));
        }

        public void ShowAggresivePacks()
        {
            if (_requiredItem == null) return;

            AppViewModel.Forms.Open(FormType.AggressivePacksForm,
                new AggressivePacksFormContext.State(_requiredItem.Value));
        }
    }
}
