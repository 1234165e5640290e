/*
 * Turns inventory items' bonus, tier, rareness and effect data into display rows and localized
 * text for the UI. GetBonuses reads the troops groups an item's type affects and the item's power
 * bonus from InventoryWrapperReadOnly, and builds one bonus row per group. The text helpers map
 * tier and rareness enum values to localization keys and pass them through Localizer.Instance.
 * Values with no mapped key come back as an empty string and are never sent to the localizer. All
 * members are static and keep no state between calls.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Inventory;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class InventoryHelper
    {

        /// <summary>
        /// One row for each troops group the item type affects, with the item's attack bonus when
        /// it has one and its defense bonus otherwise. NewValue is the bonus after an upgrade when
        /// needUpgrade is set, and the current bonus otherwise.
        /// </summary>
        public static IEnumerable<InventoryItemBonusListItem.Params> GetBonuses(SceneObject item, bool needUpgrade = false)
        {
            // This is an iterator, so nothing is read until the caller enumerates the result. A
            // null group list yields an empty sequence rather than throwing.
            var groups = item.Type.InventoryItemInfo.AffectedTroopsGroups;
            if (groups == null)
                yield break;

            // Attack versus defense is decided once for the whole item, so every row shows the
            // same kind of bonus. A base attack bonus of zero or below counts as defensive.
            var isAttacking = item.InventoryItemInfo.BaseAttackBonus > 0;
            var current = InventoryWrapperReadOnly.GetInventoryItemPowerBonus(item, null);
            // Both bonuses are fetched once, before the loop, and shared by all rows. Without
            // needUpgrade, next is current, so NewValue equals BonusValue in every row.
            var next = needUpgrade ? InventoryWrapperReadOnly.GetInventoryItemPowerBonus(item, item.Level + 1) : current;
            foreach (var group in groups)
            {
                yield return new InventoryItemBonusListItem.Params
                {
                    Group = (TroopsGroupId) group,
                    IsAttacking = isAttacking,
                    BonusValue = isAttacking ? current.AttackBonus : current.DefenseBonus,
                    NewValue = isAttacking ? next.AttackBonus : next.DefenseBonus
                };
            }
        }

        public static string GetTierTypeText(int? tierType)
        {
            if (tierType == null)
                return string.Empty;

            var text = string.Empty;
            // A tier value outside these four cases leaves text empty, so the method returns an
            // empty string.
            switch ((InventoryItemTier)tierType.Value)
            {
                case InventoryItemTier.Tier2:
                    text = "forms-currentUser-inventoryItem-tier2";
                    break;
                case InventoryItemTier.Tier3:
                    text = "forms-currentUser-inventoryItem-tier3";
                    break;
                case InventoryItemTier.Tier4:
                    text = "forms-currentUser-inventoryItem-tier4";
                    break;
                case InventoryItemTier.Tier1:
                    text = "forms-currentUser-inventoryItem-tier1";
                    break;
            }
            return string.IsNullOrEmpty(text) ? string.Empty : Localizer.Instance.Localize(text);
        }
        /// <summary>
        /// Получить описание редкости 
        /// </summary>
        public static string GetRarenessText(InventoryItemRareness rarenessType)
        {
            var text = string.Empty;
            // An unmatched rareness also leaves text empty and yields an empty string.
            switch (rarenessType)
            {
                case InventoryItemRareness.Common:
                    text = "forms-formHero_inventoryControlDescription_Common";
                    break;
                case InventoryItemRareness.Uncommon:
                    text = "forms-formHero_inventoryControlDescription_Uncommon";
                    break;
                case InventoryItemRareness.Rare:
                    text = "forms-formHero_inventoryControlDescription_Rare";
                    break;
                case InventoryItemRareness.Epic:
                    text = "forms-formHero_inventoryControlDescription_Epic";
                    break;
            }
            
     
            return string.IsNullOrEmpty(text) ? string.Empty : Localizer.Instance.Localize(text);
        }

        /// <summary>
        /// Получить заголовок для эффекта
        /// </summary>
        public static string GetEffectTitle(bool attackBonusExistance)
        {
            // True selects the attack label key and false selects the defense label key.
            return Localizer.Instance.Localize(attackBonusExistance? "forms-troopsInfo-filterAttack" : "forms-unitInfo-troopsKindDefensice");
        }
    }
}
