/*
 * Backs a panel for one sealed inventory item. Set stores the item id and an after-action callback
 * and marks the context dirty. Refresh then reads the item and its sealed data from the user and
 * fills in rarity, name, key count, affected troop groups and a localized effects line. Refresh
 * also chooses which one of the move, buy and open buttons is shown. When the item sits in a
 * temporary storage slot, Refresh turns on the normalized refresh, which counts down the remaining
 * storage time. The public handlers issue inventory commands or open dialogs and popups, and each
 * one ends by invoking the callback.
 */
using System;
using System.Linq;
using System.Text;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Inventory.Commands;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
    public class InventoryChestInfoContext : RefreshableContext
    {
        /// <summary>
        /// The inventory item id given to Set; it is used for every lookup and every command.
        /// </summary>
        private long _artifactId;
        /// <summary>
        /// Computed by GetKeyType during Refresh and handed to the key buying popup by OnBuyKey, so
        /// it only holds a real value after a Refresh that found the item.
        /// </summary>
        private int _keyId;
        /// <summary>
        /// Stays false until Set is called, so Refresh does nothing before an item id exists.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Holds the item for RefreshOnNormalized. It stays null if Refresh never found the item,
        /// and in that case the normalized refresh switches itself off.
        /// </summary>
        private UserRef<SceneObject> _item;
        private Action _onActionFinished;

        public readonly BoolProperty ShowOpenButton = new BoolProperty();
        public readonly BoolProperty ShowByButton = new BoolProperty();
        public readonly BoolProperty ShowMoveButton = new BoolProperty();

        public readonly IntProperty ChestRace = new IntProperty();
        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty RarityIndex = new IntProperty();
        public readonly IntProperty KeysQuantity = new IntProperty();

        public readonly StringProperty TemporaryTimer = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rarity = new StringProperty();
        public readonly StringProperty ContainedItems = new StringProperty();

        public readonly Collection<InventoryAffectedTroopsItemContext> AffectedTroopsGroups = new
            Collection<InventoryAffectedTroopsItemContext>();


        public InventoryChestInfoContext()
        {
        }

        /// <summary>
        /// Stores the target item and callback, then marks the context dirty so Refresh rebuilds
        /// the properties for this item.
        /// </summary>
        public void Set(long itemId, Action onActionFinished)
        {
            _artifactId = itemId;
            _inited = true;
            _onActionFinished = onActionFinished;
            MarkAsDirty();
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (!_inited)
                return;

            var item = user.Inventory.GetInventoryItem(_artifactId);
            var sealedItemData = user.Inventory.GetSealedDataById(_artifactId);

            // When either lookup fails, every property keeps what it showed for the previous item.
            if (sealedItemData == null || item == null)
            {
                return;
            }

            _item = UserRef.Make(user, item);
            _keyId = GetKeyType(sealedItemData);
            RarityIndex.Set((int)sealedItemData.Rareness);
            KeyRarity.Set((int)sealedItemData.Rareness);
            // ChestRace is the number of affected groups and KeyRace is that number minus one. One
            // group gives 0 and four give 3, which is the range SetChestName handles.
            ChestRace.Set(sealedItemData.AffectedTroopsGroups.Count);
            KeyRace.Set(sealedItemData.AffectedTroopsGroups.Count - 1);

            SetRarityTitle(sealedItemData);
            // Must run after KeyRace is set above, because the name is chosen from KeyRace.
            SetChestName();

            // The owned count of the key type found above; zero makes the buy button show instead
            // of the open button.
            KeysQuantity.Set(user.BlackMarket.GetItemsCount(_keyId));

            var slot = user.Inventory.GetSlotByInventoryItemId(_artifactId);

            // The move button appears only for items in a slot whose static kind is TempStorage.
            ShowMoveButton.Set(StaticData.Current.InventoryData.GetSlot(slot.Id).Kind ==
                               InventorySlotKind.TempStorage);

            // Only temporary storage items need the countdown in RefreshOnNormalized.
            if (ShowMoveButton)
                Subscriber.EnableOnNormalized(user);

            // Exactly one button is shown: move for temporary storage; otherwise buy when no keys
            // are owned, or open when at least one key is owned.
            ShowByButton.Set(!ShowMoveButton && KeysQuantity == 0);
            ShowOpenButton.Set(!ShowMoveButton && !ShowByButton);


            AffectedTroopsGroups.Set(sealedItemData.AffectedTroopsGroups);


            // Builds a localized header line followed by the affected group names joined with ",
            // ", for example header, newline, then "Infantry text, Artillery text".
            var sb = new StringBuilder();
            sb.AppendLine(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Effect"));

            for (int i = 0; i < sealedItemData.AffectedTroopsGroups.Count; i++)
            {
                switch ((TroopsGroupId) sealedItemData.AffectedTroopsGroups[i])
                {
                    case TroopsGroupId.Infantry:
                    case TroopsGroupId.Infantry2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                        break;
                    case TroopsGroupId.Armoured:
                    case TroopsGroupId.Armoured2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                        break;
                    case TroopsGroupId.Artillery:
                    case TroopsGroupId.Artillery2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                        break;
                    case TroopsGroupId.Aerospace:
                    case TroopsGroupId.Aerospace2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"));
                        break;
                }

                // The separator is added after every entry but the last. A group id outside the
                // listed cases adds no name but still gets a separator.
                if (i < sealedItemData.AffectedTroopsGroups.Count - 1)
                    sb.Append(", ");
            }

            ContainedItems.Set(sb.ToString());
        }

        /// <summary>
        /// Runs only while enabled by Refresh. It updates the storage timer and reports when the
        /// storage time has run out.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (_item.IsNull)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            var item = _item.Get(user);

            if (ShowMoveButton)
            {
                TimeSpan validityTime = AppModel.Settings.Features.Inventory.StorageTime;
                // Remaining time is the issue time plus the configured storage time minus the
                // normalized current time. For example, an item issued at 10:00 with 24 hours of
                // storage, checked at 09:00 the next day, has 1 hour left.
                TimeSpan period = item.InventoryItemInfo.IssueTime.Add(validityTime) - user.Normalization.Time;

                if (period.TotalSeconds > 0)
                {
                    TemporaryTimer.Set(FormatHelper.GetDateTimeString(period, DateFormatModes.ThreeValues, false, false, false, false));
                }
                else
                {
                    // Once time has run out, ticking stops and the callback tells the owner the
                    // panel's action is over.
                    Subscriber.DisableOnNormalized();
                    OnActionFinished();
                }
            }
        }

        /// <summary>
        /// Only the four listed rareness values set a title; any other value leaves Rarity as it
        /// was.
        /// </summary>
        private void SetRarityTitle(SealedInventoryItemData data)
        {
            switch (data.Rareness)
            {
                case InventoryItemRareness.Common:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Common"));
                    break;
                case InventoryItemRareness.Uncommon:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Uncommon"));
                    break;
                case InventoryItemRareness.Rare:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Rare"));
                    break;
                case InventoryItemRareness.Epic:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Epic"));
                    break;
            }
        }

        /// <summary>
        /// Chooses the key type id from the number of affected groups (1 to 4) and the rareness.
        /// Each count has three consecutive ids for Uncommon, Rare and Epic, so 2 groups with Rare
        /// gives 2504.
        /// </summary>
        private int GetKeyType(SealedInventoryItemData data)
        {
            int number = data.AffectedTroopsGroups.Count;

            switch (number)
            {
                case 1:

                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2500;
                        case InventoryItemRareness.Rare:
                            return 2501;
                        case InventoryItemRareness.Epic:
                            return 2502;
                    }

                    break;
                case 2:
                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2503;
                        case InventoryItemRareness.Rare:
                            return 2504;
                        case InventoryItemRareness.Epic:
                            return 2505;
                    }

                    break;
                case 3:

                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2506;
                        case InventoryItemRareness.Rare:
                            return 2507;
                        case InventoryItemRareness.Epic:
                            return 2508;
                    }

                    break;
                case 4:

                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2509;
                        case InventoryItemRareness.Rare:
                            return 2510;
                        case InventoryItemRareness.Epic:
                           return 2511;
                    }

                    break;
            }

            // Reached when the count is outside 1 to 4 or the rareness is not one of the three
            // above. For example, 3 groups with Common gives 2500 + 3 - 1 = 2502.
            return 2500 + data.AffectedTroopsGroups.Count - 1;
        }

        /// <summary>
        /// Picks a localized name for KeyRace values 0 to 3; any other value leaves Name unchanged.
        /// </summary>
        private void SetChestName()
        {
            switch (KeyRace.Value)
            {
                case 0:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeNords"));
                    break;
                case 1:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeOrks"));
                    break;
                case 2:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeElves"));
                    break;
                case 3:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeDragons"));
                    break;
            }
        }

        /// <summary>
        /// The callback is optional, so a null value is skipped.
        /// </summary>
        private void OnActionFinished() {
            if (_onActionFinished != null) {
                _onActionFinished();
            }
        }

        /// <summary>
        /// Moves the item into a free storage slot, or shows an alert when no storage slot is free.
        /// </summary>
        public void OnMoveToStore() {
            int? freeStorageSlotId;
            // The read guard is disposed before the command runs or the dialog opens.
            using (UserReadGuard user = AppModel.ReadUser()) {
                freeStorageSlotId = user.Inventory.GetFreeStorageSlotId();
            }

            if (!freeStorageSlotId.HasValue) {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertRemoveItem"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            }
            else {
                new MoveInventoryItemToStorageSlotCmd(_artifactId, freeStorageSlotId.Value).Execute();
            }

            // Runs whether or not the move happened, and without waiting for the command to
            // finish.
            OnActionFinished();
        }

        /// <summary>
        /// Opens the key buying popup for the key type computed in the last Refresh.
        /// </summary>
        public void OnBuyKey()
        {
            AppViewModel.Popups.Open(PopupType.InventoryKeyBuyingPopup, new InventoryKeyBuyingPopupContext.State
            {
                TypeId = _keyId
            });

            OnActionFinished();
        }

        /// <summary>
        /// Unseals the item and blocks the waiting view while the command runs, unblocking it when
        /// the command finishes. The callback fires right after the command is started.
        /// </summary>
        public void OnOpen() {
            new UnsealInventoryItemCmd(_artifactId)
                .IfStarting((cmd) => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished((cmd) => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();

            OnActionFinished();
        }

        /// <summary>
        /// Asks for confirmation and removes the item only when the answer is Yes, with the view
        /// blocked while removal runs. The callback below fires as soon as the dialog opens, before
        /// the user answers.
        /// </summary>
        public void OnDestroy() {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_descriptionAlert"), DialogResult.Yes | DialogResult.No, true,
                result => {
                    if (result == DialogResult.Yes) {
                        new RemoveInventoryItemCmd(_artifactId)
                            .IfStarting((cmd) => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                            .IfFinished((cmd) => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                            .Execute();
                    }
                }, null, null, false, ButtonColor.Red);

            OnActionFinished();
        }
    }
}
