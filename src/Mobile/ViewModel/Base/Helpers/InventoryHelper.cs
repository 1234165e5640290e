using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class InventoryHelper
    {

        /// <summary>
        /// Lazy iterator, so nothing is read from the item until the result is enumerated.
        /// needUpgrade goes to both the code list and the value lookup so they describe the same
        /// state.
        /// </summary>
        public static IEnumerable<InventoryItemBonusListItem.Params> GetBonuses(SceneObject item, bool needUpgrade = false)
        {
            foreach (var bonusCode in item.GetBonuses( needUpgrade))
            {
                var bonus = InventoryItemInfo.GetBonusDescription(bonusCode);
                // Codes with no description are skipped rather than shown blank.
                if(bonus == null)
                    continue;

                string strValue =  item.GetBonusValue(bonus.Code, needUpgrade).ToString();
                if (bonus.PercentageType)
                    strValue += "%";

                var bonusParams = new InventoryItemBonusListItem.Params
                        {
                            Tittle = bonus.LocalizationCode,
                            Icon=bonus.Icon,
                            Value = strValue
                        };

                yield return bonusParams;
            }

            {
                // Artifact bonus comes last, after all regular bonuses, and only for an
                // InventoryItem whose BonusItem is set; other scene objects yield regular bonuses
                // only.
                var itemArtifact = item as Assets.Core.Model.Gameplay.Inventory.SceneObjects.InventoryItem;
                if (itemArtifact != null && itemArtifact.BonusItem !=null)
                {
                    var bonusParams = new InventoryItemBonusListItem.Params
                    {
                        Tittle = itemArtifact.BonusItem.BonusDescription.LocalizationCode,
                        Icon = itemArtifact.BonusItem.BonusDescription.Icon,
                        Value = "+" + itemArtifact.BonusItem.BonusPower.ToString()+ " %"
                    };

                    yield return bonusParams;
                }
            }
        }

        public static string GetTierTypeText(int? tierType)
        {
            if (tierType == null)
                return string.Empty;

            var text = string.Empty;
            // Casting int to the enum does not check the range. A value matching no tier leaves
            // the key empty, so the result is empty and Localize is not called.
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
            
     
            // Any rareness outside these four cases yields an empty string.
            return string.IsNullOrEmpty(text) ? string.Empty : Localizer.Instance.Localize(text);
        }

        /// <summary>
        /// Получить заголовок для эффекта
        /// </summary>
        public static string GetEffectTitle(bool attackBonusExistance)
        {
            // True gives the attack title and false the defence title.
            return Localizer.Instance.Localize(attackBonusExistance? "forms-troopsInfo-filterAttack" : "forms-unitInfo-troopsKindDefensice");
        }
    }
}
