/*
 * Fills the general info panel for one inventory item from user data: level, bonuses, name,
 * equipped state, upgrade or destruction status, attack or other effect type, and rareness and
 * tier text. A single Set call reads everything at once, and nothing updates afterwards.
 */
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
    public class InventoryItemGeneralInfoContext : SimpleContext
    {
        public readonly ContextList<InventoryItemBonusListItem> Bonuses = new ContextList<InventoryItemBonusListItem>();
        public readonly BoolProperty EffectType = new BoolProperty(); 
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly IntProperty RarenessIndex = new IntProperty();
        public readonly StringProperty CurrentLevel = new StringProperty();
        public readonly StringProperty InventoryItem = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rareness = new StringProperty();
        public readonly StringProperty EffectTitle = new StringProperty();
        public readonly StringProperty TierText = new StringProperty();
        public readonly StringProperty Status = new StringProperty();
        public readonly BoolProperty Equipped = new BoolProperty();

        public InventoryItemGeneralInfoContext() 
        {
        }

        /// <summary>
        /// Returns early, leaving all earlier values in place, when the item is not found or its
        /// slot has no entry in static inventory data.
        /// </summary>
        public void Set(UserReadGuard user, long itemId)
        {
            var item = user.Inventory.GetInventoryItem(itemId);
            if (item == null)
                return;

            var slot = user.Inventory.GetSlotByInventoryItemId(item.Id);
            var slotInfo = StaticData.Current.InventoryData.InventorySlots.FirstOrDefault(s => s.Id == slot.Id);

            if (slotInfo == null)
            {
                return;
            }

            // The item counts as equipped only when its slot's static kind is Active.
            Equipped.Set(slotInfo.Kind == InventorySlotKind.Active);

            // A level of 0 is shown as an empty string instead of "0".
            CurrentLevel.Set(item.Level != 0 ? item.Level.ToString(CultureInfo.InvariantCulture) : string.Empty);
            Bonuses.Set(InventoryHelper.GetBonuses(item, false));
            InventoryItem.Set(item.TypeId);
            Name.Set(item.Type.Name.Value);
            InProgress.Set(item.InProgress);

            // The status stays empty unless the item is in progress. In that case it reads as
            // destruction when the construction info says so, and as upgrade otherwise.
            string statusText = string.Empty;
            if (InProgress)
                statusText = Localizer.Instance.Localize(!item.ConstructionInfo.IsDestruction
                    ? "controls-characterInventory-itemStatusUpgrade"
                    : "controls-characterInventory-itemStatusDestruction");

            Status.Set(statusText);

            // A positive base attack bonus selects the attack effect type and title; zero or less
            // selects the other one.
            bool attackBonus = item.InventoryItemInfo.BaseAttackBonus > 0;
            EffectType.Set(attackBonus);
            EffectTitle.Set(InventoryHelper.GetEffectTitle(attackBonus));
            
            // Rareness and tier come from the item's type info, not from the item's own info used
            // above.
            RarenessIndex.Set((int)item.Type.InventoryItemInfo.Rareness);
            TierText.Set(InventoryHelper.GetTierTypeText(item.Type.InventoryItemInfo.RequiredTier));
            Rareness.Set(InventoryHelper.GetRarenessText(item.Type.InventoryItemInfo.Rareness));
        }
    }
}
