using System;

namespace Assets.Core.Model.Utils.Attributes
{
    /// <summary>
    /// What kind of black-market item a BlackMarketItemId member is: its group flags (boosts,
    /// resurrections, inventory packs...), its tier and rarity, and the numbers some kinds carry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BlackMarketKindAttribute : Attribute
    {
        public bool AdditionalUnit { get; set; }

        public bool AllianceCityTeleportBonusPack { get; set; }

        public bool AllianceMission { get; set; }

        public bool Bonus { get; set; }

        public bool Common { get; set; }

        public bool DynamicBuyTackable { get; set; }

        public bool Epic { get; set; }

        public bool ExpenseReduce { get; set; }

        public bool GenericBoost { get; set; }

        public bool GoldMoney { get; set; }

        public bool InventoryGift { get; set; }

        public bool InventoryTierSystem { get; set; }

        public bool Item { get; set; }

        public bool ItemUpgradeBuilding { get; set; }

        public bool ItemUpgradeTechnologies { get; set; }

        public bool KeyInventory { get; set; }

        public bool Magdalene { get; set; }

        public bool MovementBoost { get; set; }

        public bool NeedBuyPack { get; set; }

        public bool NoRank { get; set; }

        public bool Rare { get; set; }

        public bool ResetDailyQuestIsTacable { get; set; }

        public bool ResetReconTimer { get; set; }

        public bool RestDailyQuest { get; set; }

        public bool Resurrect { get; set; }

        public bool ResurrectByI { get; set; }

        public bool ResurrectDrawing { get; set; }

        public bool ResurrectMutation1 { get; set; }

        public bool ResurrectMutation2 { get; set; }

        public bool SlotBoost { get; set; }

        public bool Tevery6Hours { get; set; }

        public bool Tier1 { get; set; }

        public bool Tier2 { get; set; }

        public bool Tier3 { get; set; }

        public bool Uncommon { get; set; }

        public bool UrantiteTitanMoneyBoost { get; set; }

        public bool UseTierFromContext { get; set; }

        public bool VipBonusPoints { get; set; }

        public bool VipOnly { get; set; }

        public int ExpenseReduceRate { get; set; }

        public int NumberOfUnits { get; set; }

        public int PackLevel { get; set; }

        public int Tier { get; set; }
    }
}
