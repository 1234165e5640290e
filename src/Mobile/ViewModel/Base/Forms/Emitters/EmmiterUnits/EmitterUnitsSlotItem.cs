/*
 * Backs one row of the emitter garrison list, whether a header, a warning or an actual tower unit
 * slot. Set fills the shared row fields and then adds slot text, a paid-slot warning, a section
 * title with an occupancy count and an unpaid price. It takes these from the static slot
 * definition and the location's tower data. The stored slot, price and location reference let
 * BuyUnitSlot confirm and run a purchase. Both send actions open the troop sending form, tagged
 * with this row's slot id.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmmiterUnits;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using System.Linq;
using UnityEngine;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Core.Model.Common;
using Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
using Assets.Core.Model.Gameplay;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
    public class EmitterUnitsSlotItem : TroopInSectorItemContext
    {
        private UserRef<Location> _locationRef;
        private Assets.Core.Model.Gameplay.Common.Resources _price;

        /// <summary>
        /// Null gives an empty string. A low-rank viewer of an occupied slot gets the low-rank
        /// text, whatever the slot type. Otherwise the text follows the slot's own IsFree check.
        /// </summary>
        private static string GetSlotInfoText(TowerUnitSlot slot, bool hasLowRang)
        {
            if (slot == null) return string.Empty;

            if (hasLowRang && slot.UserId.HasValue)
            {
                return Localizer.Instance.Localize("forms-emitterInfo-unitstab-slotWithUnit-lowAllianceRank");
            }

            return slot.IsFree() ? Localizer.Instance.Localize("forms-emitterInfo-unitstab-availableUnitSlot-info") : Localizer.Instance.Localize("forms-emitterInfo-unitstab-paidUnitSlot-info");
        }
        public readonly StringProperty WarrningMessage = new StringProperty();
        public readonly StringProperty UnitSlotsAmount = new StringProperty();
        public readonly IntProperty Price = new IntProperty();
        public readonly BoolProperty HasLowRang = new BoolProperty();
        private TowerUnitSlot _slot;
        private bool _hasLowRang;
        /// <summary>
        /// A null location sets nothing, not even the base fields. Header and warning rows have no
        /// slot and stop after the base Set. Slot rows also stop there if the static data has no
        /// definition for their SlotId.
        /// </summary>
        public override void Set(UserReadGuard user, TroopInSectorItemContext.Params data)
        {
            if (data.Location == null) return;

            _slot = data.UnitsSlot;
            _hasLowRang = user.Alliance.HasOneOfThreeLowRangs;
            HasLowRang.Set(_hasLowRang);
            // The target is the negated location id, so location 12 becomes -12. It is written
            // both into data and into the row before base.Set runs.
            data.TargetId = -data.Location.Id;
            TargetId = data.TargetId;
            OwnerId = AppModel.UserId;
            base.Set(user, data);

            if (data.UnitsSlot == null) return;

            var slot = StaticData.Current.TowerData.GetUnitSlotById(data.UnitsSlot.SlotId);

            if (slot == null) return;

            _locationRef = new UserRef<Location>(user, data.Location);
            SlotId = data.UnitsSlot.SlotId;
            // A slot counts as paid when its static definition has a price, independent of whether
            // this instance has been bought.
            var haveToBy = slot.Price != null;
            Text.Set(GetSlotInfoText(data.UnitsSlot, _hasLowRang));
            WarrningMessage.Set(haveToBy ? Localizer.Instance.Localize("forms-emitterInfo-unitstab-paidUnitSlot-warrning") : string.Empty);
            // Only the first row of a section gets its title and occupancy count. With 5 free
            // slots, 2 of them holding a player, the count reads "2/5"; for paid slots it counts
            // bought ones instead.
            if (data.IsFirstInList)
            {
                if (!haveToBy)
                {
                    var allSlots = data.Location.GameData.TowerData.UnitSlots.Where(s => UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList();
                    var enteredUsers = allSlots.Where(s => s.UserId.HasValue).ToList();

                    Title.SetLocalizedValue(@"forms-emitterInfo-unitstab-title-reinforcementFromPlayers");
                    UnitSlotsAmount.Set($"{enteredUsers.Count()}/{allSlots.Count}");
                }
                else
                {
                    var allSlots = data.Location.GameData.TowerData.UnitSlots.Where(s => !UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList();
                    var enteredUsers = allSlots.Where(s => s.Bought);
                    Title.SetLocalizedValue(@"forms-emitterInfo-unitstab-title-additionalSlotsForReinforcement");
                    UnitSlotsAmount.Set($"{enteredUsers.Count()}/{allSlots.Count}");

                }
            }
            // A price is stored only for a paid slot not yet bought, so BuyUnitSlot does nothing
            // for free or already-bought slots. GoldMoney is cast to int for display.
            if (haveToBy && !data.UnitsSlot.Bought)
            {
                _price = slot.Price;
                Price.Set((int) slot.Price.GoldMoney);
            }
        }

        /// <summary>
        /// Opens the troop sending form filtered to the given target, unit and owner, and always
        /// carries this row's SlotId.
        /// </summary>
        private void Send(long? targetId, int? unitId, long? ownerId, TroopsHelpers.TroopsFilterCategories filterCategory, TroopsOrderId orderId)
        {
            // The read guard is released before the form opens; if the user is not on the map,
            // nothing opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!TroopsHelpers.TroopsSendingHelper.IfUserOnMap(user)) return;
            }

            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsHelpers.TroopsFilterHelper.FilterSettings
                {
                    TargetId = targetId,
                    UnitId = unitId.HasValue ? unitId.Value : (long?)null,
                    OwnerId = ownerId,
                    TowerUnitSlotId = SlotId,
                },

                Filter = new TroopsHelpers.TroopsFilterHelper.Filter
                {
                    CategoryFilter = filterCategory,
                    KindIdfilter = TroopsKindId.All
                },
                OrderId = orderId,
                SelectedSectorTroopsPayload = null,
                SelectedBunkerTroops = null,
            });
        }

        /// <summary>
        /// Needs a slot id, a stored unpaid price and a slot from Set; any one missing makes this a
        /// no-op.
        /// </summary>
        public void BuyUnitSlot()
        {
            if (!SlotId.HasValue || _price == null || _slot == null) return;

            var cmd = new BuyTowerUnitSlotCmd(_locationRef, SlotId.Value);

            // The purchase command is not run here. Its Execute is handed to the confirmation
            // popup together with the price and the two localized texts.
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(_price, cmd.BlockUi().Execute, 
                Localizer.Instance.Localize("popup-purchaseConformation-emitterUnitSlot"), 
                Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm")));
        }

        /// <summary>
        /// Sends the current user's own troops as reinforcement to this row's negated location
        /// target, after the map-access check, which may show a popup.
        /// </summary>
        public void OpenTroopsSendingFormForSlot()
        {
            if (!GlobalMapSectorsHelper.CheckIsMapAllowedWithPoup()) return;

            Send(TargetId, null, AppModel.UserId, TroopsHelpers.TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement);
        }

        /// <summary>
        /// Reuses this row's category filter. The unit id is narrowed from long to int before the
        /// form converts it back to long.
        /// </summary>
        protected override void OpenTroopsSendingFormCallback(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
        {
            Send(targetUserId, (int)unitId, userId, Filter, orderId);
        }
    }
}
