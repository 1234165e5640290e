/*
 * Drives one black-market item tile that may be a gem chest, a gem-removal item or a slot key.
 * Refresh copies the owned count into Amount, then derives flags, description, name, icon and
 * button text from whichever data block the base item carries. Buying shows a confirmation popup
 * and then sends a buy command for one item. Using first checks the player's building of type
 * GemLabBuildingId and then asks how many chests to open; OpenChest sends an activation command
 * and, on success, opens a results popup. The slider writes SelectedAmount, which OpenChest reads
 * and then resets to 1.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;
using Assets.Mobile.ViewModel.Base.Popups;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.GemChestRemoval
{
    public class BlackMarketGemChestRemovalItemContext : BlackMarketItemBaseContext
    {
        /// <summary>
        /// One id serves two lookups: finding the player's building in the sector and fetching its
        /// static object type.
        /// </summary>
        private const int GemLabBuildingId = 151;

        public readonly BoolProperty IsIncomeItem = new BoolProperty();
        public readonly BoolProperty IsGemChest = new BoolProperty();
        public readonly BoolProperty IsGemRemoval = new BoolProperty();
        public readonly BoolProperty IsSlotKey = new BoolProperty();
        public readonly BoolProperty GemChestBonus = new BoolProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty BuyButtonText = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly BlackMarketSliderContext Slider = new BlackMarketSliderContext();

        /// <summary>
        /// Number picked on the slider. OnSelectionChanged keeps it at 1 or more, and OpenChest
        /// resets it to 1 after sending its command.
        /// </summary>
        protected int SelectedAmount = 1;

        protected virtual void SetParameters([NotNull] UserReadGuard user)
        {
            // Each flag comes from which data block is non-null. In the chain below, gem chest
            // wins over gem removal, which wins over slot key, so an item carrying several blocks
            // is described as a chest.
            IsGemChest.Set(BaseItem.ChestData != null);
            IsGemRemoval.Set(BaseItem.GemRemovalData != null);
            IsSlotKey.Set(BaseItem.SlotActivatorData != null);

            if (IsGemChest)
            {
                Description.Set(BaseItem.Name);

                // The discount check against the gem discount type runs only for gem chests.
                CheckDiscountAndGetActualPrice(
                    user,
                    StaticDiscountTypeId.Gems);
            }
            else if (IsGemRemoval)
            {
                Description.SetLocalizedValue("forms-blackMarketItem-gemChestRemoval-additioalInfo");
            }
            else if (IsSlotKey)
            {
                Description.SetLocalizedValue("forms-blackMarketItem-SlotKey-additioalInfo");
            }
            else
                Description.Set(string.Empty);

            // Chests show a shared localized title and move their own item name into Description;
            // every other kind shows the item name as its title.
            Name.Set(IsGemChest
                ? Localizer.Instance.Localize("forms-blackMarket-items-vipTab-gemChest")
                : BaseItem.Name);

            // Slot keys get no icon index here, so IconIndex keeps its previous value for them.
            // Anything that is not gem removal, including an item with no data block, uses the
            // chest icon lookup.
            if (!IsSlotKey)
                IconIndex.Set(!IsGemRemoval
                    ? GemsHelper.GetChestIconIndex(BaseItem.Id)
                    : GemsHelper.GetRemovalIconIndex(BaseItem.Id));

            if (IsGemChest)
                GemChestBonus.Set(GemsHelper.IsGemChestBonus(BaseItem.Id));

            // Only chests and slot keys can be used from storage; gem-removal items and items with
            // no data block hide the button.
            StorageUseButtonVisibility.Set(IsGemChest || IsSlotKey);

            BuyButtonText.SetLocalizedValue("forms-blackMarket-items-buttonBuy");

            // Amount was filled from Count by Refresh just before this call, so the slider starts
            // from the owned count.
            Slider.Set(Amount.Value);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // SetAmount must run first because SetParameters reads Amount.Value for the slider.
            SetAmount(Count);
            SetParameters(user);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Keeps SelectedAmount in step with the slider.
            Slider.OnSelectedValueChanged += OnSelectionChanged;
        }

        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }

        private void ExcecuteBuyCommand()
        {
            // Each confirmed purchase buys exactly one item, whatever the slider shows.
            BuyBlackMarketItemCmd cmd = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);
            // The context is marked dirty as soon as the command starts, before any result
            // arrives.
            cmd.IfStarting(k => MarkAsDirty()).Execute();
        }

        /// <summary>
        /// Called from the player's own items list; it skips the open-all choice and always shows
        /// the plain yes/no confirmation.
        /// </summary>
        public void UseItemAtOnce()
        {
            Use(true);
        }

        protected override void UseItem()
        {
            Use();
        }

        /// <summary>
        /// User data is read inside the using block, and only the values needed later are kept, so
        /// the dialogs below open after the read guard is released.
        /// </summary>
        private void Use(bool isMyItemsCall = false)
        {
            SceneObjectType gemLabType;
            int? targetSlot;
            bool gemLabExists;

            using (var user = AppModel.ReadUser())
            {
                var gemLabBuilding = user.Sector.GetBuildingByType(GemLabBuildingId, 0);
                gemLabExists = gemLabBuilding != null;
                gemLabType = StaticData.GetObjectType(GemLabBuildingId);

                if (gemLabExists)
                {
                    var gemLabLocked = gemLabBuilding.Buyable.IsLocked;
                    // A building counts as max level when its level equals the type's level count.
                    // The lock alert is skipped at max level, which also avoids reading info for a
                    // level that does not exist.
                    var gemLabMaxLevel = gemLabBuilding.Level == gemLabType.SaleableInfo.LevelsCount;

                    if (gemLabLocked && !gemLabMaxLevel)
                    {
                        // The alert reports the requirement of the next level; for example, a
                        // locked level 2 lab shows the user level required for level 3.
                        var gemLabMaxLevelInfo = gemLabType.SaleableInfo.GetLevelInfo(gemLabBuilding.Level + 1);
                        var reqUserLevel = gemLabMaxLevelInfo.RequiredUserLevel;

                        AppViewModel.Alerts.Open(
                            PopupType.AlertPopup,
                            new AlertPopupContextState
                            {
                                Message = Localizer.Instance.Localize("popup-openGemChest-gemLabLocked", reqUserLevel),
                                Buttons = DialogResult.Ok
                            });

                        return;
                    }
                }

                // The target slot is only used by the build form opened when the lab is missing.
                targetSlot = user.Sector.GetTargetSlot(GemLabBuildingId);
            }

            if (!gemLabExists)
            {
                // Missing lab: Yes is labelled with the build text and opens the building info
                // form for the lab type at the target slot; Ok just closes.
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popups-gems-openGemsChestPopup-attentionArticle-buildingDoesNotExist"),
                    DialogResult.Ok | DialogResult.Yes,
                    true,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                            AppViewModel.Forms.Open(
                                FormType.BuildingInfoForm,
                                new BuildingInfoContext.State(gemLabType, targetSlot));
                    },
                    Localizer.Instance.Localize("forms-buildingInfo-construction-build"));
            }
            else if (isMyItemsCall || Count == 1)
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popup-openChestPopup-conformationMessage"),
                    DialogResult.No | DialogResult.Yes,
                    true,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                            OpenChest();
                    },
                    null,
                    null,
                    false);
            else
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-Text"),
                    DialogResult.Yes | DialogResult.Ok,
                    true,
                    result =>
                    {
                        switch (result)
                        {
                            // Yes passes Count, so openAll becomes true; Ok passes 1. OpenChest
                            // still sends SelectedAmount as the quantity in both cases.
                            case DialogResult.Yes:
                                OpenChest(Count);
                                break;

                            case DialogResult.Ok:
                                OpenChest(1);
                                break;
                        }
                    },
                    Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-buttonOpenAll"),
                    Localizer.Instance.Localize("forms-gems-craftingGemsControl-popupButtonOpenChestName"),
                    false);
        }

        private void OpenChest(int count = 1)
        {
            // openAll comes from the dialog choice and selected comes from the slider. The popup
            // gets the gem list only when neither is set; otherwise it gets a chest count,
            // preferring the slider amount. Example: Count 5, slider at 3, Open all chosen, so the
            // command is sent with openAll true and quantity 3, and the popup shows 3 chests.
            bool openAll = count > 1;
            bool selected = SelectedAmount > 1;
            // The callback captures this local, so it keeps the value even though SelectedAmount
            // is reset below.
            var amount = SelectedAmount;

            var cmd = new ActivateBlackMarketItemCmd(ItemId.Value, openAll, SelectedAmount);

            cmd.IfOk(command =>
            {
                var result = command as ActivateBlackMarketItemCmd;

                // Any other command type ends here without a popup.
                if (result == null)
                    return;

                AppViewModel.Popups.Open(
                    PopupType.OpenGemChestPopup,
                    new OpenGemChestPopupContext.State
                    {
                        Gems = !openAll && !selected
                            ? result.Response.Value.ChestActivationResult.Gems
                            : null,

                        ButtonGoToBlackMarket = true,
                        ChestsCount = selected ? amount : count,
                    });
            }).Execute();

            // Resets the selection so the next opening starts from one.
            SelectedAmount = 1;
        }

        private void OnSelectionChanged(int itemsAmount)
        {
            // Zero and negative values become 1, as does 1 itself.
            SelectedAmount = itemsAmount <= 1 ? 1 : itemsAmount;
        }
    }
}
