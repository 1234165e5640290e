/*
 * Describes one black market offer as read from short JSON keys: identity, texts, icon, a stored
 * price and limits, plus one optional payload object for each kind of offer. ItemTypeId works out
 * the kind of offer from which payload is set, checking payloads in a fixed order and caching the
 * first answer other than ItemsWithoutData. GetPrice asks the user's shop model for the price,
 * while OriginalPrice and HasPrice expose the stored value unchanged.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class BlackMarketItem
    {
        [Json.Json("i")]
        public int Id;

        /// <summary>
        /// Stored price from the data; other code reads it only through OriginalPrice and HasPrice,
        /// since GetPrice goes to the shop model instead.
        /// </summary>
        [Json.Json("p")]
        private Resources _price;

        [Json.Json("l")]
        public LocalizedText Name;

        [Json.Json("ld")]
        public LocalizedText Description;

        [Json.Json("u")]
        public string IconUrl;

        /// <summary>
        /// Null when the data gives the offer no lifetime.
        /// </summary>
        [Json.Json("h")]
        public TimeSpan? LifeTime;

        /// <summary>
        /// Each payload field from here on is null unless the offer is of that kind. GetItemTypeId
        /// returns the kind of the first non-null payload in its own order, so an item carrying
        /// several payloads still resolves to exactly one kind.
        /// </summary>
        [Json.Json("k")]
        public BlackMarketPackData PackData;

        [Json.Json("m")]
        public int PurchaseLimit;

        /// <summary>
        /// Affects classification only together with both InventoryKeyData and InventoryItemData;
        /// see GetItemTypeId.
        /// </summary>
        [Json.Json("j")]
        public bool IsComplex;

        [Json.Json("r")]
        public ResourceData ResourcesData;

        [Json.Json("n")]
        public ResourceBoostData ResourcesBoostData;

        [Json.Json("z")]
        public ResourceConsumptionData ResourceConsumptionData;

        [Json.Json("b")]
        public BoostData BoostData;

        [Json.Json("bt")]
        public BoostTowerUpgradeData BoostTowerUpgradeData;

        [Json.Json("c")]
        public ChestData ChestData;

        [Json.Json("g")]
        public GemRemovalData GemRemovalData;

        [Json.Json("a")]
        public VipActivatorData VipActivatorData;

        [Json.Json("v")]
        public VipPointsData VipPointsData;

        [Json.Json("s")]
        public UpdateSectorData UpdateSectorData;

        [Json.Json("d")]
        public DiscardSkillsData DiscardSkillsData;

        [Json.Json("o")]
        public AdditionalRobberyData AdditionalRobberyData;

        [Json.Json("t")]
        public SlotActivatorData SlotActivatorData;

        [Json.Json("q")]
        public ConstructionPointsData ConstructionPointsData;

        [Json.Json("w")]
        public ConstructionWorkerData ConstructionWorkersData;

        [Json.Json("e")]
        public InventoryKeyData InventoryKeyData;

        [Json.Json("f")]
        public StaticBonusPackData StaticBonusPackData;

        [Json.Json("x")]
        public SectorTeleportData SectorTeleportData;

        [Json.Json("y")]
        public InventoryItemData InventoryItemData;

        [Json.Json("ct")]
        public CancelUnitData CancelUnitData;

        [Json.Json("rd")]
        public ResetDailyData ResetDaily;

        [Json.Json("ed")]
        public BlackMarketEffectData EffectData;

        [Json.Json("bb")]
        public BluelightBonusData BluelightBonusData;

        /// <summary>
        /// A non-null list counts for classification even when it is empty.
        /// </summary>
        [Json.Json("rl")]
        public List<RaidLocationBonusData> RaidLocationsBonusData;

        [Json.Json("at")]
        public AllianceCityTeleportData AllianceCityTeleportData;

        [Json.Json("ar")]
        public ResearcherData ResearcherData;

        [Json.Json("ad")]
        public InventoryItemDestroyer InventoryItemDestroyerData;

        /// <summary>
        /// Cache for ItemTypeId; ItemsWithoutData doubles as the not-yet-computed marker.
        /// </summary>
        private BlackMarketItemTypeId _typeId = BlackMarketItemTypeId.ItemsWithoutData;

        /// <summary>
        /// Raw stored price. It is skipped during serialization because the underlying field is
        /// already written under key p.
        /// </summary>
        [Json.JsonSkip]
        public Resources OriginalPrice
        {
            get
            {
                return _price;
            }
        }

        /// <summary>
        /// Computed on the first read and then cached, so payloads assigned after a read that
        /// produced a real kind do not change the result. An item that resolves to ItemsWithoutData
        /// is classified again on every read.
        /// </summary>
        public BlackMarketItemTypeId ItemTypeId
        {
            get
            {
                if (_typeId == BlackMarketItemTypeId.ItemsWithoutData)
                {
                    _typeId = GetItemTypeId();
                }
                return _typeId;
            }
        }

        public bool HasPrice
        {
            get
            {
                return _price != null;
            }
        }

        /// <summary>
        /// Opens a read guard on the current user for the duration of the lookup and disposes it
        /// before returning. Callers that already hold a guard should use the overload, so that no
        /// second guard is opened.
        /// </summary>
        public Resources GetPrice()
        {
            Resources price;
            using (var user = AppModel.ReadUser())
            {
                price = GetPrice(user);
            }
            return price;
        }

        /// <summary>
        /// Delegates entirely to the user's shop model; this method itself never reads the stored
        /// price.
        /// </summary>
        public Resources GetPrice(UserReadGuard user)
        {
            return user.Shop.GetBlackMarketItemPrice(this);
        }

        /// <summary>
        /// True only when both the key payload and the inventory item payload are set.
        /// </summary>
        public bool IsInventoryChestItem
        {
            get
            {
                return InventoryKeyData != null && InventoryItemData != null;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Id, Name);
        }

        /// <summary>
        /// The first non-null payload in this order wins. For example, an item with
        /// InventoryKeyData and InventoryItemData but IsComplex false is not an inventory chest;
        /// because the key check comes first, it becomes InventoryKeyItems, and with IsComplex true
        /// it is InventoryChestItems. Likewise, BoostData is checked before BoostTowerUpgradeData,
        /// so an item carrying both is BoostItems.
        /// </summary>
        private BlackMarketItemTypeId GetItemTypeId()
        {
            if (IsComplex && IsInventoryChestItem)
            {
                return BlackMarketItemTypeId.InventoryChestItems;
            }
            if (PackData != null)
            {
                return BlackMarketItemTypeId.UpgradePackItems;
            }
            if (ResourcesData != null)
            {
                return BlackMarketItemTypeId.ResourceItems;
            }
            if (ResourcesBoostData != null)
            {
                return BlackMarketItemTypeId.ResourceBoostItems;
            }
            if (ResourceConsumptionData != null)
            {
                return BlackMarketItemTypeId.ResourceConsumptionItems;
            }
            if (BoostData != null)
            {
                return BlackMarketItemTypeId.BoostItems;
            }
            if (ChestData != null)
            {
                return BlackMarketItemTypeId.GemChestItems;
            }
            if (GemRemovalData != null)
            {
                return BlackMarketItemTypeId.GemRemovalItems;
            }
            if (VipActivatorData != null)
            {
                return BlackMarketItemTypeId.VipActivatorItems;
            }
            if (VipPointsData != null)
            {
                return BlackMarketItemTypeId.VipPointItems;
            }
            if (UpdateSectorData != null)
            {
                return BlackMarketItemTypeId.UpdateSectorItems;
            }
            if (DiscardSkillsData != null)
            {
                return BlackMarketItemTypeId.DiscardSkillItems;
            }
            if (AdditionalRobberyData != null)
            {
                return BlackMarketItemTypeId.AdditionalRobberyItems;
            }
            if (SlotActivatorData != null)
            {
                return BlackMarketItemTypeId.SlotActivatorItems;
            }
            if (ConstructionPointsData != null)
            {
                return BlackMarketItemTypeId.ConstructionPointItems;
            }
            if (ConstructionWorkersData != null)
            {
                return BlackMarketItemTypeId.ConstructionWorkerItems;
            }
            if (InventoryKeyData != null)
            {
                return BlackMarketItemTypeId.InventoryKeyItems;
            }
            if (StaticBonusPackData != null)
            {
                return BlackMarketItemTypeId.StaticBonusPackItems;
            }
            if (SectorTeleportData != null)
            {
                return BlackMarketItemTypeId.SectorTeleportItems;
            }
            if (InventoryItemData != null)
            {
                return BlackMarketItemTypeId.InventoryItems;
            }
            if (CancelUnitData != null)
            {
                return BlackMarketItemTypeId.CancelUnitItems;
            }
            if (ResetDaily != null)
            {
                return BlackMarketItemTypeId.ResetDailyItems;
            }
            if (EffectData != null)
            {
                return BlackMarketItemTypeId.EffectItems;
            }
            if (BluelightBonusData != null)
            {
                return BlackMarketItemTypeId.BluelightBonusItems;
            }
            if (RaidLocationsBonusData != null)
            {
                return BlackMarketItemTypeId.AdditionalRaidLocationsItems;
            }
            if (AllianceCityTeleportData != null)
            {
                return BlackMarketItemTypeId.AllianceCityTeleportItems;
            }
            if (ResearcherData != null)
            {
                return BlackMarketItemTypeId.ResercherItems;
            }
            if (InventoryItemDestroyerData != null)
            {
                return BlackMarketItemTypeId.ItemDestroyerItems;
            }
            if (BoostTowerUpgradeData != null)
            {
                return BlackMarketItemTypeId.TowerBoostItems;
            }
            return BlackMarketItemTypeId.ItemsWithoutData;
        }
    }
}
