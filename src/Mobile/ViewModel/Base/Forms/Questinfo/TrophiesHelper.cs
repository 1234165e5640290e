/*
 * Builds the reward entries (Trophies.Parameters) that a form shows for a user prize, a quest
 * state, a raid story bonus or an alliance achievement bonus, and sorts them. Each public
 * GetTrophyItemContexts overload returns null for a null source. Otherwise it copies the source
 * into the private CustomBonuses shape and hands it to GetOrderedTrophyItemContexts, which
 * enumerates entries section by section and sorts them with GetTrophyWeight and the static weight
 * tables. Shop items in a reward go through GetBlackMarketItems and the BlackMarketItem extension,
 * which chooses an entry shape for each item type and may read the user's workers, researchers,
 * gems and shop storage. Each entry's own Weight comes from an optional QuestBonusesWeights
 * through SafeGetWeight. The entry builders are yield iterators and the sort is a deferred
 * OrderBy, so static and user data behind the entries is read only when the caller enumerates the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public static partial class TrophiesHelper
    {
        /// <summary>
        /// Common shape that every reward source is copied into before enumeration. Each Convert
        /// overload fills only the fields its source has, and the other fields keep their defaults
        /// of null or zero, which the builders treat as "nothing to show".
        /// </summary>
        private class CustomBonuses
        {
            /// <summary>
            /// Assigned only to options inside a selectable group, from the option's BonusesId, and
            /// copied onto that option's entry as SelectableId.
            /// </summary>
            public int Id;
            public Resources Resources;
            public Troops Troops;
            public long Experience;
            public int SkillPoints;
            public int VipPoints;
            /// <summary>
            /// Shop item type id mapped to quantity. GetBlackMarketItems walks it in ascending key
            /// order.
            /// </summary>
            public Dictionary<int, int> BlackMarketItems;
            public int ConstructionWorkers;
            /// <summary>
            /// Optional per-entry weights. When this is null, every entry built from these bonuses
            /// gets Weight 0.
            /// </summary>
            public QuestBonusesWeights Weights;
            public List<InventoryItemQuestBonus> InventoryItem;
            public int ConstructionBlocks;
            public DragonResources DragonResources;
            /// <summary>
            /// Nullable. An entry is produced only when it has a value and that value is positive.
            /// </summary>
            public int? DragonPoint;
            public AllianceResources AllianceResources;
            public AllianceTacticsBonuses AllianceTacticsBonuses;
        }

        /// <summary>
        /// Quest reward shape. When SelectableBonuses is set, enumeration shows only the selectable
        /// options and ignores the fixed fields inherited from CustomBonuses.
        /// </summary>
        private class SelectableCustomBonuses : CustomBonuses
        {
            /// <summary>
            /// Each element is one group of alternative options, and each option is a full
            /// CustomBonuses.
            /// </summary>
            public List<SelectableBonus> SelectableBonuses;

            /// <summary>
            /// Used when the quest definition has no fixed Bonuses. All fields stay at their
            /// defaults, so only selectable options can produce entries.
            /// </summary>
            public SelectableCustomBonuses()
            {
            }

            /// <summary>
            /// Copies every fixed reward field from the given bonuses. Id is not copied and stays
            /// 0.
            /// </summary>
            public SelectableCustomBonuses(CustomBonuses bonuses)
            {
                Resources = bonuses.Resources;
                Troops = bonuses.Troops;
                Experience = bonuses.Experience;
                SkillPoints = bonuses.SkillPoints;
                VipPoints = bonuses.VipPoints;
                BlackMarketItems = bonuses.BlackMarketItems;
                ConstructionWorkers = bonuses.ConstructionWorkers;
                Weights = bonuses.Weights;
                InventoryItem = bonuses.InventoryItem;
                ConstructionBlocks = bonuses.ConstructionBlocks;
                DragonResources = bonuses.DragonResources;
                DragonPoint = bonuses.DragonPoint;
                AllianceResources = bonuses.AllianceResources;
                AllianceTacticsBonuses = bonuses.AllianceTacticsBonuses;
            }
        }

        /// <summary>
        /// One group of alternatives. Enumeration shows one entry per option in the group.
        /// </summary>
        private class SelectableBonus
        {
            public List<CustomBonuses> Bonuses;
        }

        /// <summary>
        /// Display options for the builders. A default instance has every flag false, so bonus
        /// crystals and alliance rewards are shown and numbers are not flagged for formatting.
        /// </summary>
        public struct MakerParams
        {
            /// <summary>
            /// Checked only by the Resources builder, where it drops the GoldMoney entry.
            /// </summary>
            public bool ExcludeBonusCrystals;
            /// <summary>
            /// Copied into NumberFormatRequired on most built entries. Entries from a few shop item
            /// kinds, and the alliance, tactics and inventory entries, leave it unset.
            /// </summary>
            public bool ValueFormatRequired;
            /// <summary>
            /// When true, alliance resource entries are omitted even if the user has an alliance
            /// city.
            /// </summary>
            public bool DoNotShowAllianceReward;
        }

        /// <summary>
        /// Fallback weight for any key missing from a table. It is larger than every table value,
        /// so unlisted kinds sort after all listed ones.
        /// </summary>
        private const int DefaultTrophyWeight = 1000000;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Sort order by trophy type, with lower values first. For example, UnitsUranium (50) sorts
        /// before GemChest (3000). Resources and ResourceBoost entries are not weighed here;
        /// GetTrophyWeight sends them to the tables below.
        /// </summary>
        private static readonly Dictionary<int, int> TrophiesWeight = new Dictionary<int, int>
        {
            {(int) Trophies.Types.UnitsUranium, 50},
            {(int) Trophies.Types.UnitsTitanium, 100},
            {(int) Trophies.Types.UnitsFuel, 200},
            {(int) Trophies.Types.Uranium, 300},
            {(int) Trophies.Types.UnitsMoney, 400},
            {(int) Trophies.Types.UnitsGoldMoney, 500},
            {(int) Trophies.Types.Trophy, 600},
            {(int) Trophies.Types.Worker, 700},
            {(int) Trophies.Types.Titanium, 800},
            {(int) Trophies.Types.Fuel, 900},
            {(int) Trophies.Types.Chest, 1000},
            {(int) Trophies.Types.SilverChest, 1100},
            {(int) Trophies.Types.GoldChest, 1200},
            {(int) Trophies.Types.Experience, 1300},
            {(int) Trophies.Types.SkillPoints, 1400},
            {(int) Trophies.Types.VipPoints, 1500},
            {(int) Trophies.Types.ConstructionBlocks, 1600},
            {(int) Trophies.Types.Gold, 1900},
            {(int) Trophies.Types.Money, 2000},
            {(int) Trophies.Types.GemChest, 3000},
        };

        /// <summary>
        /// Weights for resources granted as a direct amount (Count 0). Uranium, Titanite and Money
        /// (10–25) sort before every trophy type. The other resources (1800–1804) land between
        /// ConstructionBlocks (1600) and Gold (1900).
        /// </summary>
        private static readonly Dictionary<int, int> ResourceWeight = new Dictionary<int, int>
        {
            {(int) ResourceTypeId.Uranium, 10},
            {(int) ResourceTypeId.Titanite, 20},
            {(int) ResourceTypeId.Money, 25},
            {(int) ResourceTypeId.Biochips, 1800},
            {(int) ResourceTypeId.GoldMoney, 1801},
            {(int) ResourceTypeId.BlackCrystals, 1802},
            {(int) ResourceTypeId.ConstructionItems, 1803},
            {(int) ResourceTypeId.Gold, 1804},
        };

        /// <summary>
        /// Weights for resources that come from a shop pack (Count &gt; 0). The premium resources
        /// are 1900–1904, so they sort after their direct-amount counterparts. Biochips at 1900
        /// ties with the Gold trophy type.
        /// </summary>
        private static readonly Dictionary<int, int> ResourcePacksWeight = new Dictionary<int, int>
        {
            {(int) ResourceTypeId.Uranium, 10},
            {(int) ResourceTypeId.Titanite, 20},
            {(int) ResourceTypeId.Money, 25},
            {(int) ResourceTypeId.Biochips, 1900},
            {(int) ResourceTypeId.GoldMoney, 1901},
            {(int) ResourceTypeId.BlackCrystals, 1902},
            {(int) ResourceTypeId.ConstructionItems, 1903},
            {(int) ResourceTypeId.Gold, 1904},
        };

        /// <summary>
        /// Keyed by ResourceBoostIndex. Indexes 0–2 are the single-resource boosts. Indexes 3 and
        /// 4, which are set for boosts of all three resources, are absent and get
        /// DefaultTrophyWeight.
        /// </summary>
        private static readonly Dictionary<int, int> ResourceBoostsWeight = new Dictionary<int, int>
        {
            {0, 1700},
            {1, 1701},
            {2, 1702},
        };

        /// <summary>
        /// Field-for-field copy of a prize. Neither InventoryItem nor Id is set, and the prize's
        /// DragonPoints goes into DragonPoint.
        /// </summary>
        private static CustomBonuses Convert(UserPrize uPrize)
        {
            var customBonus = new CustomBonuses
            {
                Resources = uPrize.Resources,
                Troops = uPrize.Troops,
                Experience = uPrize.Experience,
                SkillPoints = uPrize.SkillPoints,
                BlackMarketItems = uPrize.BlackMarketItems,
                VipPoints = uPrize.VipPoints,
                ConstructionBlocks = uPrize.ConstructionBlocks,
                ConstructionWorkers = uPrize.ConstructionWorkers,
                DragonResources = uPrize.DragonResources,
                DragonPoint = uPrize.DragonPoints,
                AllianceResources = uPrize.AllianceResources,
                AllianceTacticsBonuses = uPrize.AllianceTacticsBonuses,
                Weights = uPrize.Weights
            };

            return customBonus;
        }

        /// <summary>
        /// Fixed bonuses come from the quest definition found in user.Quests by the state's
        /// QuestId. Selectable options come from the state itself.
        /// </summary>
        private static SelectableCustomBonuses Convert(UserReadGuard user, QuestState questState)
        {
            var id = questState.QuestId;
            var quest = user.Quests[id];

            // A quest without fixed Bonuses still gets an instance, so its selectable options can
            // be shown.
            var result = quest.Bonuses == null
                ? new SelectableCustomBonuses()
                : new SelectableCustomBonuses(Convert(quest.Bonuses));

            if (questState.SelectableBonuses != null)
            {
                // Each state group becomes a SelectableBonus. Each option is converted and tagged
                // with its BonusesId so the entry built from it can carry SelectableId.
                result.SelectableBonuses = (from qs in questState.SelectableBonuses
                    select new SelectableBonus
                    {
                        Bonuses = qs.Bonuses.Select(b =>
                        {
                            var bonus = Convert(b);
                            bonus.Id = b.BonusesId;
                            return bonus;
                        }).ToList()
                    }).ToList();
            }

            return result;
        }

        /// <summary>
        /// Raid story bonuses carry only resources, troops and skill points. Everything else stays
        /// empty.
        /// </summary>
        private static CustomBonuses Convert(RaidLocationStoryBonus rBonuses)
        {
            var customBonus = new CustomBonuses
            {
                Resources = rBonuses.Resources,
                Troops = rBonuses.Troops,
                SkillPoints = rBonuses.SkillPoints,
            };
            return customBonus;
        }

        /// <summary>
        /// Alliance achievement bonuses carry only user troops and skill points.
        /// </summary>
        private static CustomBonuses Convert(AlianceAchievementBonusInfo aBonuses)
        {
            var customBonus = new CustomBonuses
            {
                Troops = aBonuses.BonusUserTroops,
                SkillPoints = aBonuses.BonusUserSkillPoints,
            };

            return customBonus;
        }

        /// <summary>
        /// Table lookup with a fallback. For example, Gold in ResourceWeight gives 1804, and a
        /// resource missing from the table gives 1000000.
        /// </summary>
        public static int GetResourceWeight(Dictionary<int, int> weightList, ResourceTypeId type)
        {
            var typeId = (int) type;
            return weightList.ContainsKey(typeId) ? weightList[typeId] : DefaultTrophyWeight;
        }

        /// <summary>
        /// Looks up a boost icon index. Index 1 gives 1701, and index 3 or 4 gives
        /// DefaultTrophyWeight.
        /// </summary>
        public static int GetResourceBoostWeight(int typeId)
        {
            return ResourceBoostsWeight.ContainsKey(typeId) ? ResourceBoostsWeight[typeId] : DefaultTrophyWeight;
        }

        /// <summary>
        /// Sort weight for an entry; lower values come first. Entries with Trophy Resources are plain
        /// resources weighed by Resource. Count &gt; 0 marks resources from a shop item, and those
        /// use the pack table. For example, Gold weighs 1804 as a direct amount and 1904 as a pack,
        /// while Uranium weighs 10 either way.
        /// </summary>
        public static int GetTrophyWeight(Trophies.Parameters data)
        {
            if (data.Trophy == Trophies.Types.Resources)
            {
                return data.Count > 0
                    ? GetResourceWeight(ResourcePacksWeight, data.Resource)
                    : GetResourceWeight(ResourceWeight, data.Resource);
            }

            // Resource boosts are weighed by their icon index rather than by trophy type. For
            // example, a uranium boost (index 0) gets 1700.
            if (data.Trophy == Trophies.Types.ResourceBoost)
            {
                return GetResourceBoostWeight(data.ResourceBoostIndex);
            }

            // An entry that wraps a selectable list weighs as its first element, recursively. An
            // empty list falls through to the trophy type lookup below.
            if (data.Selectable != null)
            {
                Trophies.Parameters trophyItemContext = data.Selectable.FirstOrDefault();
                if (trophyItemContext != null)
                {
                    return GetTrophyWeight(trophyItemContext);
                }
            }

            // Every other entry is weighed by its trophy type. Types missing from TrophiesWeight,
            // such as Troops or DragonResources, get the default and go last. The Weight field the
            // builders fill is not read by this method.
            var id = (int) data.Trophy;
            return TrophiesWeight.ContainsKey(id) ? TrophiesWeight[id] : DefaultTrophyWeight;
        }

        /// <summary>
        /// Icon index for a single-resource boost: Uranium 0, Titanite 1, Money 2. Any other
        /// resource throws.
        /// </summary>
        public static int GetResourceBoostIconIndex(ResourceTypeId resource)
        {
            switch (resource)
            {
                case ResourceTypeId.Uranium:
                    
                    return 0;

                case ResourceTypeId.Titanite:
                    
                    return 1;

                case ResourceTypeId.Money:
                    
                    return 2;

                default:
                    throw new Exception("Unknown resource boost icon index.");
            }
        }

        /// <summary>
        /// Maps a speed-up coefficient to an icon index: (0, 0.25] gives 2, (0.25, 0.5] gives 1 and
        /// (0.5, 0.75] gives 0. For example, 0.4 gives 1. A value of zero or less, or above 0.75,
        /// throws ArgumentException.
        /// </summary>
        public static int GetTroopsBoosIconIndex(double time)
        {
            if (time <= 0)
            {
                throw new ArgumentException("Wrong time boost type");
            }

            if (time <= 0.25)
            {
                return 2;
            }

            if (time <= 0.5)
            {
                return 1;
            }

            if (time <= 0.75)
            {
                return 0;
            }

            throw new ArgumentException("Wrong time boost type");
        }

        /// <summary>
        /// Returns the weight stored for an id. When the id is missing, TryGetValue leaves result
        /// at 0, so the method logs an error and returns 0. The entry then sorts as if it had no
        /// weight.
        /// </summary>
        public static long SafeGetWeight(Dictionary<int, long> weight, int id)
        {
            long result;
            if (!weight.TryGetValue(id, out result))
            {
                Log.ErrorFormat("Item {0} has no weight!", id);
            }

            return result;
        }

        /// <summary>
        /// Returns null, not an empty sequence, for a null prize, so callers must check before
        /// enumerating.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadGuard user, UserPrize bonuses,
            MakerParams parameters = new MakerParams())
        {
            if (bonuses == null)
            {
                return null;
            }

            return GetOrderedTrophyItemContexts(user, Convert(bonuses), parameters);
        }

        /// <summary>
        /// The only public overload whose source becomes SelectableCustomBonuses, so only quest
        /// rewards get the selectable-option path.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadGuard user, QuestState questState,
            MakerParams parameters = new MakerParams())
        {
            if (questState == null)
            {
                return null;
            }

            return GetOrderedTrophyItemContexts(user, Convert(user, questState), parameters);
        }

        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadGuard user,
            RaidLocationStoryBonus bonuses, MakerParams parameters = new MakerParams())
        {
            if (bonuses == null)
            {
                return null;
            }

            return GetOrderedTrophyItemContexts(user, Convert(bonuses), parameters);
        }

        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadGuard user,
            AlianceAchievementBonusInfo bonuses, MakerParams parameters = new MakerParams())
        {
            if (bonuses == null)
            {
                return null;
            }

            return GetOrderedTrophyItemContexts(user, Convert(bonuses), parameters);
        }

        /// <summary>
        /// As an iterator, a null or empty dictionary gives an empty sequence rather than null,
        /// which differs from the GetTrophyItemContexts overloads.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetBlackMarketItems(
            UserReadGuard user,
            Dictionary<int, int> bonuses,
            QuestBonusesWeights weights = null,
            MakerParams parameters = new MakerParams())
        {
            if (bonuses == null || bonuses.Count == 0)
            {
                yield break;
            }

            // Sorting by item id gives the same entry order whatever order the dictionary
            // enumerates in.
            foreach (var item in bonuses.OrderBy(bmi => bmi.Key))
            {
                // Ids that static data does not know are skipped without an entry or a log line.
                var bItem = StaticData.Current.BlackMarketData.GetType(item.Key);

                if (bItem == null)
                {
                    continue;
                }

                // Slot activator keys are hidden when UserHasAllKeys reports that the user needs
                // no more.
                if (bItem.ItemTypeId == BlackMarketItemTypeId.SlotActivatorItems && UserHasAllKeys(user))
                {
                    continue;
                }

                // One shop item can produce no entry, one entry or several. A boost item with both
                // time and speed-up data yields two.
                foreach (
                    var context in GetTrophiesContexts(bItem, user, item.Value, weights, parameters))
                {
                    yield return context;
                }
            }
        }

        /// <summary>
        /// Picks the weight source for a resource entry. With no weights it returns 0. With count
        /// &gt; 0 and a shop item id it uses weights.BlackMarketItems[id], for example count 2 and
        /// id 15 read entry 15. Otherwise it uses weights.Other keyed by the bonus type.
        /// </summary>
        private static long GetResourcesSortingWeight(QuestBonusesWeights weights, int count, QuestBonusTypeId bonusTypeId, int? bmTypeId)
        {
            if (weights == null)
                return 0;

            if (count > 0 && bmTypeId != null)
                return TrophiesHelper.SafeGetWeight(weights.BlackMarketItems, bmTypeId.Value);

            return TrophiesHelper.SafeGetWeight(weights.Other, (int)bonusTypeId);
        }

        /// <summary>
        /// Yields one entry per positive resource, in the fixed order Uranium, Titanite, Money,
        /// GoldMoney, Biochips, BlackCrystals, ConstructionItems. The amount goes in DoubleValue.
        /// Count carries the pack quantity, and 0 means a direct reward, which GetTrophyWeight uses
        /// to choose between the two resource tables.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(this Resources resources, int count = 0,
            QuestBonusesWeights weights = null, MakerParams parameters = new MakerParams(), int? bmTypeId = null)
        {
            if (resources == null)
            {
                yield break;
            }

            if (resources.Uranium > 0)
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.Uranium,
                                     DoubleValue = resources.Uranium,
                                     Count = count,
                                     Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesUranium, bmTypeId),
                                     NumberFormatRequired = parameters.ValueFormatRequired,
                                 };
            if (resources.Titanite > 0)
                yield return new Trophies.Parameters
                {
                    Resource = ResourceTypeId.Titanite,
                    DoubleValue = resources.Titanite,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesTitanium, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
            if (resources.Money > 0)
                yield return new Trophies.Parameters
                {
                    Resource = ResourceTypeId.Money,
                    DoubleValue = resources.Money,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesMoney, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
            // The only resource gated by a MakerParams flag. With ExcludeBonusCrystals set,
            // GoldMoney is dropped and the other resources still appear.
            if (resources.GoldMoney > 0 && !parameters.ExcludeBonusCrystals)
                yield return new Trophies.Parameters
                {
                    Resource = ResourceTypeId.GoldMoney,
                    DoubleValue = resources.GoldMoney,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesGoldMoney, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
            if (resources.Biochips > 0)
                yield return new Trophies.Parameters
                {
                    Resource = ResourceTypeId.Biochips,
                    DoubleValue = resources.Biochips,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourceBiochips, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
            if (resources.BlackCrystals > 0)
                yield return new Trophies.Parameters
                {
                    Resource = ResourceTypeId.BlackCrystals,
                    DoubleValue = resources.BlackCrystals,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesBlackCrystals, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
            if (resources.ConstructionItems > 0)
                yield return new Trophies.Parameters
                {
                    Resource = ResourceTypeId.ConstructionItems,
                    DoubleValue = resources.ConstructionItems,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesConstructionItems, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
        }

        /// <summary>
        /// Yields Cash, then TechPoints, for each positive amount. The amount is cast to long and
        /// put in Count. These entries set no Weight and no number-format flag.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetAllianceResources(this AllianceResources allianceResources){
            

            if (allianceResources == null)
            {
                yield break;
            }            

            if (allianceResources.Cash > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.AllianceResources,
                    Count = (long)allianceResources.Cash,
                    AllianceResourceType = AllianceResourceType.Cash
                };
            if (allianceResources.TechPoints > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.AllianceResources,
                    Count = (long)allianceResources.TechPoints,
                    AllianceResourceType = AllianceResourceType.TechPoints
                };            
        }

        /// <summary>
        /// Yields Jade, Opal and Ruby entries in that order for each positive amount. All of them
        /// have trophy type DragonResources, which is missing from TrophiesWeight, so they sort
        /// with the default weight.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(this DragonResources dragonResources,int count = 0, QuestBonusesWeights weights = null, MakerParams parameters = new MakerParams(), int? bmTypeId = null)
        {
            if (dragonResources == null)
            {
                yield break;
            }

            if (dragonResources.Jade > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.DragonResources,
                    DragonResource = DragonResourceTypeId.Jade,
                    DoubleValue = dragonResources.Jade,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.DragonResourcesJade, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
            if (dragonResources.Opal > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.DragonResources,
                    DragonResource = DragonResourceTypeId.Opal,
                    DoubleValue = dragonResources.Opal,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.DragonResourcesOpal, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
            if (dragonResources.Ruby > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.DragonResources,
                    DragonResource = DragonResourceTypeId.Ruby,
                    DoubleValue = dragonResources.Ruby,
                    Count = count,
                    Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.DragonResourcesRuby, bmTypeId),
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };


        }

        /// <summary>
        /// OrderBy is a stable sort, so entries with equal weights keep the order in which they
        /// were built. For example, troops and dragon resources, which both get the default weight,
        /// stay in builder order after every listed kind.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetOrderedTrophyItemContexts(UserReadGuard user, CustomBonuses bonuses,
            MakerParams parameters)
        {
            return GetTrophyItemContexts(user, bonuses, parameters).OrderBy(GetTrophyWeight);
        }

        /// <summary>
        /// Chosen by overload resolution when the argument's static type is
        /// SelectableCustomBonuses, which only the quest state path produces.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetOrderedTrophyItemContexts(UserReadGuard user, SelectableCustomBonuses bonuses,
            MakerParams parameters)
        {
            return GetTrophyItemContexts(user, bonuses, parameters).OrderBy(GetTrophyWeight);
        }

        /// <summary>
        /// Builds entries in a fixed section order: experience, troops, skill points, VIP points,
        /// construction blocks, shop items, dragon points, inventory, resources, dragon resources,
        /// alliance resources, workers, then tactics. This order settles ties in the later sort and
        /// decides which entry represents an option on the selectable path.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadGuard user, CustomBonuses bonuses,
            MakerParams parameters)
        {
            // Any non-zero experience produces an entry. The other numeric sections below require
            // a positive value.
            if (bonuses.Experience != 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.Experience,
                    DoubleValue = bonuses.Experience,
                    Count = bonuses.Experience,
                    Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)(QuestBonusTypeId.Experience)) : 0,
                    NumberFormatRequired = parameters.ValueFormatRequired,
                };
           
            // The Troops extension yields nothing for null troops, so no null check is needed
            // here.
            foreach (var cx in bonuses.Troops.GetTrophiesContexts(bonuses.Weights, parameters))
            {
                yield return cx;
            }

            if (bonuses.SkillPoints > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.SkillPoints,
                    DoubleValue = bonuses.SkillPoints,
                    Count = bonuses.SkillPoints,
                    Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)(QuestBonusTypeId.SkillPoints)) : 0,
                    NumberFormatRequired = parameters.ValueFormatRequired,

                };
            if (bonuses.VipPoints > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.VipPoints,
                    DoubleValue = bonuses.VipPoints,
                    Count = bonuses.VipPoints,
                    Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)(QuestBonusTypeId.VipPoints)) : 0,
                    NumberFormatRequired = parameters.ValueFormatRequired,

                };
            // Construction blocks get no Weight, so it stays at its default.
            if (bonuses.ConstructionBlocks > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.ConstructionBlocks,
                    DoubleValue = bonuses.ConstructionBlocks,
                    Count = bonuses.ConstructionBlocks,
                    NumberFormatRequired = parameters.ValueFormatRequired,

                };

            // GetBlackMarketItems yields nothing for a null or empty dictionary.
            foreach (
                var cx in GetBlackMarketItems(user, bonuses.BlackMarketItems, bonuses.Weights, parameters))
            {
                yield return cx;
            }

            if (bonuses.DragonPoint != null && bonuses.DragonPoint > 0)
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.DragonPoints,
                    DoubleValue = bonuses.DragonPoint.Value,
                    Count = bonuses.DragonPoint.Value,
                    Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)(QuestBonusTypeId.DragonPoints)) : 0,
                    NumberFormatRequired = parameters.ValueFormatRequired
                };

            // Yields one entry per inventory item, each with Count 1.
            if (bonuses.InventoryItem != null)
                foreach (var inventoryItem in GetTrophiesContexts(bonuses.InventoryItem))
                {
                    yield return inventoryItem;
                }

            // Count 0 marks these as direct rewards, so they use ResourceWeight and weights.Other
            // rather than the pack table.
            if (bonuses.Resources != null)
            {
                foreach (var cx in bonuses.Resources.GetTrophiesContexts(0, bonuses.Weights, parameters))
                {
                    yield return cx;
                }
            }            

            if (bonuses.DragonResources != null)
            {
                foreach (var cx in bonuses.DragonResources.GetTrophiesContexts(0, bonuses.Weights, parameters))
                {
                    yield return cx;
                }
            }

            // Alliance resources are shown only when the user has an alliance city and the caller
            // has not suppressed them. Evaluating this condition reads user.Alliance.City.
            if (bonuses.AllianceResources != null && 
                user.Alliance.City.HasAllianceCity && !parameters.DoNotShowAllianceReward)
            {
                foreach (var cx in bonuses.AllianceResources.GetAllianceResources())
                {
                    yield return cx;
                }
            }
            // The worker reward is hidden when the user's construction worker count already equals
            // Workers.MaxCount. It is shown when Workers is null.
            if ((user.Workers == null || user.ConstructionData.ConstructionWorkersCount != user.Workers.MaxCount) && bonuses.ConstructionWorkers != 0)
            {
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.Worker,
                    Count = bonuses.ConstructionWorkers,
                    Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)(QuestBonusTypeId.Worker)) : 0,
                    NumberFormatRequired = parameters.ValueFormatRequired,

                };                    
            }
            // Tactics buffs and debuffs become separate entries that carry only the trophy type
            // and count, with no weight.
            if (bonuses.AllianceTacticsBonuses != null && bonuses.AllianceTacticsBonuses.BuffsCount > 0)                            
            {                  
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.AllianceBuffItem,
                    Count = bonuses.AllianceTacticsBonuses.BuffsCount,                    
                };
            }
            if (bonuses.AllianceTacticsBonuses != null && bonuses.AllianceTacticsBonuses.DebuffsCount > 0)                
            {                                
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.AllianceDebuffItem,
                    Count = bonuses.AllianceTacticsBonuses.DebuffsCount,                    
                };
            }
        }

        /// <summary>
        /// For each option, only the first entry its CustomBonuses builds is shown, tagged with the
        /// option's Id, and options that build nothing are dropped. For example, an option with 10
        /// troops and 500 uranium shows only the troops entry, because troops come earlier in the
        /// section order.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadGuard user,
            SelectableCustomBonuses bonuses, MakerParams parameters)
        {
            // When options exist, the fixed bonuses copied from the quest definition are not
            // shown.
            if (bonuses.SelectableBonuses != null)
            {
                foreach (var selectableBonus in bonuses.SelectableBonuses)
                {
                    var result = selectableBonus.Bonuses.Select(b =>
                    {
                        var context = GetTrophyItemContexts(user, b, parameters).FirstOrDefault();
                        if (context != null)
                        {
                            context.SelectableId = b.Id;
                        }
                        return context;
                    }).Where(c => c != null);

                    foreach (var cx in result)
                    {
                       yield return cx;                   
                    }
                }
            }
            else
            {
                // The cast makes overload resolution pick the CustomBonuses builder. Without it,
                // the call would bind to this same method again.
                foreach (var cx in GetTrophyItemContexts(user, (CustomBonuses) bonuses, parameters))
                {
                    yield return cx;
                }                    
            }
        }

        /// <summary>
        /// One entry per troop type with a positive count, weighed by the type's troop weight.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(this Troops troops, QuestBonusesWeights weights = null, MakerParams parameters = new MakerParams())
        {
            if (troops == null)
            {
                yield break;
            }

            // Produces one entry per troop type with a positive count, in the order CountByType
            // enumerates. Each entry's weight is looked up by troop type id in weights.Troops.
            foreach (var kv in troops.CountByType.Where(kv => kv.Value > 0))
            {
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.Troops,
                    Troop = (TroopsTypeId)kv.Key,
                    DoubleValue = kv.Value,
                    Count = kv.Value,
                    Weight = weights != null ? SafeGetWeight(weights.Troops, kv.Key) : 0,
                    NumberFormatRequired = parameters.ValueFormatRequired
                };
            }
        }

        /// <summary>
        /// Callers must pass a non-null list. The builder checks InventoryItem before calling.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetTrophiesContexts(IEnumerable<InventoryItemQuestBonus> inventoryItems)
        {
            foreach (var inventoryItem in inventoryItems)
            {
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.InventoryChest,
                    QuestInventoryItem = inventoryItem,
                    Count = 1
                };
            }           
        }

        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(this BlackMarketItem bItem, UserReadGuard user,
            int quantity, QuestBonusesWeights weights = null, 
            MakerParams parameters = new MakerParams())
        {
            // Switches on the item type to pick the entry shape. Item types without a case yield
            // nothing. The quantity becomes Count, and only the construction point case also
            // multiplies it into the value.
            switch (bItem.ItemTypeId)
            {
                case BlackMarketItemTypeId.ResourceBoostItems:

                    // Stays 0 when the boost raises none of the three resources.
                    var index = 0;

                    // A boost of all three resources uses index 3 if it lasts under three days and
                    // 4 otherwise. For example, 172800 seconds is 2 days and gives 3, while 259200
                    // seconds is 3 days and gives 4. Otherwise the first positive resource,
                    // checked in the order Uranium, Titanite, Money, picks index 0–2.
                    if (bItem.ResourcesBoostData.Resources.Uranium > 0 &&
                                bItem.ResourcesBoostData.Resources.Titanite > 0 &&
                                bItem.ResourcesBoostData.Resources.Money > 0)
                    {
                        var duration = TimeSpan.FromSeconds(bItem.ResourcesBoostData.DurationSeconds);
                        index = duration.Days < 3 ? 3 : 4;
                    }
                    else if (bItem.ResourcesBoostData.Resources.Uranium > 0)
                    {
                        index = GetResourceBoostIconIndex(ResourceTypeId.Uranium);
                    }
                    else if (bItem.ResourcesBoostData.Resources.Titanite > 0)
                    {
                        index = GetResourceBoostIconIndex(ResourceTypeId.Titanite);
                    }
                    else if (bItem.ResourcesBoostData.Resources.Money > 0)
                    {
                        index = GetResourceBoostIconIndex(ResourceTypeId.Money);
                    }


                    var value = bItem.ResourcesBoostData.Resources.GetAny();

                    // The same index goes into ResourceBoostIndex, which GetTrophyWeight reads,
                    // and into TimeBoostIndex.
                    yield return new Trophies.Parameters
                    {
                        ResourceBoostIndex = index,
                        Trophy = Trophies.Types.ResourceBoost,
                        DoubleValue = value,
                        StringValue = Localizer.Instance.Localize("forms-global-variableWithPercentage", value),
                        Count = quantity,
                        TimeBoostIndex = index,
                        BoostId = bItem.Id,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired,
                        Duration = bItem.ResourcesBoostData.DurationSeconds,
                    };

                    break;

                case BlackMarketItemTypeId.BoostItems:

                    // A boost item can yield both a time entry and a troops speed-up entry when
                    // both of its values are positive.
                    if (bItem.BoostData.TimeSeconds > 0)
                    {
                        yield return new Trophies.Parameters
                        {
                            Trophy = Trophies.Types.TimeBoost,
                            StringValue = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(bItem.BoostData.TimeSeconds), DateFormatModes.Full),
                            Count = quantity,
                            TimeBoostIndex = BoostsHelper.GetAccelerationBoostIconId(TimeSpan.FromSeconds(bItem.BoostData.TimeSeconds)),
                            BoostId = bItem.Id,
                            Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                            NumberFormatRequired = parameters.ValueFormatRequired
                        };
                    }

                    // Because of the > 0 guard, only coefficients above 0.75 can make
                    // GetTroopsBoosIconIndex throw on this path. The shown percentage is (1 −
                    // coefficient) × 100, so a coefficient of 0.25 reads as 75 and uses icon 2.
                    if (bItem.BoostData.SpeedUpCoeficient > 0)
                    {
                        yield return new Trophies.Parameters
                        {
                            Trophy = Trophies.Types.TroopsBoost,
                            StringValue = Localizer.Instance.Localize("forms-global-variableWithPercentage", (1-bItem.BoostData.SpeedUpCoeficient)*100),
                            Count = quantity,
                            TimeBoostIndex = GetTroopsBoosIconIndex(bItem.BoostData.SpeedUpCoeficient),
                            BoostId = bItem.Id,
                            Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                            NumberFormatRequired = parameters.ValueFormatRequired
                        };
                    }

                    break;

                case BlackMarketItemTypeId.ResourceItems:

                    foreach (var context in bItem.ResourcesData.Resources.GetTrophiesContexts(quantity, weights, parameters, bItem.Id))
                    {
                        yield return context;
                    }
                    break;

                case BlackMarketItemTypeId.VipPointItems:

                    // Items worth less than one VIP point produce no entry.
                    if (bItem.VipPointsData.Points >= 1)
                    {
                        yield return new Trophies.Parameters
                        {
                            Trophy = Trophies.Types.VipPointsItem,
                            DoubleValue = bItem.VipPointsData.Points,
                            Count = quantity,
                            Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                            NumberFormatRequired = parameters.ValueFormatRequired
                        };
                    }

                    break;

                case BlackMarketItemTypeId.VipActivatorItems:

                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.VipActivator,
                        DoubleValue = bItem.VipActivatorData.DurationSeconds,
                        Count = quantity,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired
                    };
                    break;

                case BlackMarketItemTypeId.GemChestItems:
                    // Gem chests from rewards are flagged as not openable.
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.GemChest,
                        TypeId = bItem.Id,
                        Count = quantity,
                        GemChestCantBeOpen = true,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired,
                    };
                    break;

                case BlackMarketItemTypeId.GemRemovalItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.GemRemoval,
                        TypeId = bItem.Id,
                        Count = quantity,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        GemLevel = bItem.GemRemovalData.GemLevelTo,
                        NumberFormatRequired = parameters.ValueFormatRequired,
                    };
                    break;

                case BlackMarketItemTypeId.SlotActivatorItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.GemSlotKey,
                        Count = quantity,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired
                    };
                    break;


                case BlackMarketItemTypeId.SectorTeleportItems:
                    // The directed flag is the opposite of the item's Random setting. This entry
                    // sets no Weight.
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.SectorTeleport,
                        Count = quantity,
                        SectorTeleportDirectedType = !bItem.SectorTeleportData.Random,
                        NumberFormatRequired = parameters.ValueFormatRequired,
                    };
                    break;

                case BlackMarketItemTypeId.UpgradePackItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.UpgradePack,
                        Count = quantity,
                        DoubleValue = bItem.PackData.ItemCount,
                        PackType = bItem.PackData.Type,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired
                    };
                    break;

                case BlackMarketItemTypeId.InventoryChestItems:
                    // Yields an entry only for items that report IsInventoryChestItem. The
                    // required technology goes in TypeId and the rareness, as an int, in
                    // DoubleValue.
                    if (bItem.IsInventoryChestItem)
                    {
                        yield return new Trophies.Parameters
                        {
                            Trophy = Trophies.Types.InventoryChest,
                            TypeId = bItem.InventoryKeyData.RequiredTechnology,
                            DoubleValue = (int)bItem.InventoryKeyData.Rareness,
                            Count = quantity,
                            Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                            StringValue = bItem.Name
                        };
                    }
                    break;
                case BlackMarketItemTypeId.InventoryKeyItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.InventoryKey,
                        InventoryKey = bItem.InventoryKeyData,
                        Count = quantity,
                        DoubleValue = 1,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired,
                    };
                    break;

                case BlackMarketItemTypeId.DiscardSkillItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.DiscardSkill,
                        Count = quantity,
                        DoubleValue = quantity,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired
                    };
                    break;

                case BlackMarketItemTypeId.UpdateSectorItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.SectorUpgradeItem,
                        UpdateSectorType = bItem.UpdateSectorData.Type,
                        Count = quantity,
                        DoubleValue = 1,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired
                    };
                    break;

                case BlackMarketItemTypeId.ConstructionPointItems:
                    // The only case that multiplies by quantity. For example, 50 points per item
                    // with quantity 3 gives DoubleValue 150 and Count 3.
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.ConstructionBlocks,
                        DoubleValue = bItem.ConstructionPointsData.ConstructionPoints * quantity,
                        Count = quantity,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired
                    };
                    break;

                case BlackMarketItemTypeId.ConstructionWorkerItems:
                    // Uses the same "workers not full" test as the fixed ConstructionWorkers
                    // reward. The weight comes from Other[Worker], not from the item id.
                    if (user.Workers == null || user.ConstructionData.ConstructionWorkersCount != user.Workers.MaxCount)
                    {
                        yield return new Trophies.Parameters
                        {
                            Trophy = Trophies.Types.TemporalWorker,
                            TypeId = bItem.Id,
                            Count = quantity,
                            Weight = weights != null ? SafeGetWeight(weights.Other, (int)(QuestBonusTypeId.Worker)) : 0,
                            NumberFormatRequired = parameters.ValueFormatRequired
                        };
                    }
                    break;

                case BlackMarketItemTypeId.ResourceConsumptionItems:
                    // The icon index comes from BlackMarketItemHelper and the value is the
                    // consumption duration in seconds. The percentage label is built from the
                    // item's resources.
                    yield return new Trophies.Parameters
                    {
                        ResourceBoostIndex = BlackMarketItemHelper.GetConsumptionBoostIconId(bItem),
                        Trophy = Trophies.Types.ConsumptionReduce,
                        StringValue =
                                        Localizer.Instance.Localize("forms-global-variableWithPercentage",
                                            bItem.ResourceConsumptionData.Resources.GetAny()),
                        Count = quantity,
                        DoubleValue = bItem.ResourceConsumptionData.DurationSeconds,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        NumberFormatRequired = parameters.ValueFormatRequired
                    };
                    break;

                case BlackMarketItemTypeId.ResetDailyItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.ResetDaily,
                        Count = quantity,
                        DailyQuestKind = (int)bItem.ResetDaily.DailyQuestKind,
                        NumberFormatRequired = parameters.ValueFormatRequired,
                        StringValue = bItem.Name,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                    };
                    break;

                case BlackMarketItemTypeId.EffectItems:

                    // Nested switch on the effect type. Effect types without a case yield nothing.
                    var type = bItem.EffectData.TypeId;

                    switch (type)
                    {
                        case EffectTypeId.UserAutoMoveTroopsBunker:
                            yield return new Trophies.Parameters
                            {
                                Trophy = Trophies.Types.AutoMoveTroopsBunkerItem,
                                Count = quantity,
                                DoubleValue = bItem.EffectData.TimeSeconds,
                                TypeId = bItem.Id - 10055,
                                Duration = bItem.EffectData.TimeSeconds,
                                NumberFormatRequired = parameters.ValueFormatRequired

                            };
                            break;

                        // The attack, defense and combined power bonuses all share the
                        // IncreasePowerItem entry. A missing Power value shows as 0.
                        case EffectTypeId.UserAttackPowerBonus:
                        case EffectTypeId.UserDefensePowerBonus:
                        case EffectTypeId.UserAttackAndDefensePowerBonus:
                            yield return new Trophies.Parameters
                            {
                                Trophy = Trophies.Types.IncreasePowerItem,
                                Count = quantity,
                                DoubleValue = bItem.EffectData.Power ?? 0,
                                TypeId = bItem.Id,
                                Duration = bItem.EffectData.TimeSeconds,
                                NumberFormatRequired = parameters.ValueFormatRequired,
                                StringValue = bItem.Name,
                            };
                            break;

                        // Both protection effects share the Shields entry. Its duration comes from
                        // the effect time.
                        case EffectTypeId.UserFullProtection:
                        case EffectTypeId.UserProtectionIntelligence:
                            yield return new Trophies.Parameters
                            {
                                Trophy = Trophies.Types.Shields,
                                Count = quantity,
                                TypeId = bItem.Id,
                                Duration = bItem.EffectData.TimeSeconds,
                                NumberFormatRequired = parameters.ValueFormatRequired,
                                StringValue = bItem.Name
                            };
                            break;

                    }

                    break;

                // This entry and the raid location and city teleport entries below carry only the
                // type and count, with no weight and no format flag.
                case BlackMarketItemTypeId.CancelUnitItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.CancelUnitItem,
                        Count = quantity,
                        StringValue = bItem.Name
                    };

                    break;

                case BlackMarketItemTypeId.AdditionalRaidLocationsItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.AdditionalRaidLocationsItem,
                        Count = quantity,
                    };

                    break;

                case BlackMarketItemTypeId.AllianceCityTeleportItems:
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.AllianceCityTeleportItem,
                        Count = quantity,
                    };

                    break;

                case BlackMarketItemTypeId.ResercherItems:
                    // Researcher items are hidden when the user's available researchers already
                    // equal MaxCount. They are shown when Researchers is null.
                    if (user.Researchers == null || user.Researchers.AvailableWorkersCount != user.Researchers.MaxCount)
                    {
                        yield return new Trophies.Parameters
                        {
                            Trophy = Trophies.Types.TemporalResearcher,
                            Count = quantity,
                            Weight = weights != null ? SafeGetWeight(weights.Other, (int)(QuestBonusTypeId.Worker)) : 0,
                            TypeId = bItem.Id,
                            Duration = bItem.ResearcherData.Duration.TotalSeconds,
                            NumberFormatRequired = parameters.ValueFormatRequired
                        };
                    }
                    break;

                case BlackMarketItemTypeId.ItemDestroyerItems:
                    // Destroyer items follow the same rule as researcher items, using
                    // InventoryDestroyers.
                    if (user.InventoryDestroyers == null || user.InventoryDestroyers.AvailableWorkersCount != user.InventoryDestroyers.MaxCount)
                    {
                        yield return new Trophies.Parameters
                        {
                            Trophy = Trophies.Types.TemporalBreaker,
                            Count = quantity,
                            Weight = weights != null ? SafeGetWeight(weights.Other, (int)(QuestBonusTypeId.Worker)) : 0,
                            TypeId = bItem.Id,
                            Duration = bItem.InventoryItemDestroyerData.Duration.TotalSeconds,
                            NumberFormatRequired = parameters.ValueFormatRequired
                        };
                    }
                    break;

                case BlackMarketItemTypeId.TowerBoostItems:

                    // With no tower upgrade data, enumeration for this item ends without an entry.
                    if(bItem.BoostTowerUpgradeData == null)
                        yield break;

                    // When the boost is not a coefficient, BoostValue is seconds, shown as a time
                    // span and also used as Duration. When it is a coefficient, it is shown as a
                    // truncated percentage, so 0.155 shows "15%", and Duration is 0.
                    yield return new Trophies.Parameters
                    {
                        Index = BoostsHelper.GetTowerBoostIconId(bItem),
                        Trophy = Trophies.Types.TowerBoostItem,
                        Count = quantity,
                        DoubleValue = bItem.BoostTowerUpgradeData.BoostValue,
                        StringValue = !bItem.BoostTowerUpgradeData.IsCoefficient ? FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(bItem.BoostTowerUpgradeData.BoostValue), DateFormatModes.Full, false, true) : string.Format("{0}%", (int)((bItem.BoostTowerUpgradeData.BoostValue) * 100)),
                        BoostId = bItem.Id,
                        Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0,
                        Duration = !bItem.BoostTowerUpgradeData.IsCoefficient ? bItem.BoostTowerUpgradeData.BoostValue : 0,
                    };
                    break;

            }
        }

        /// <summary>
        /// Subtracts the user's active gems and their stored slot activator items from 3, and
        /// returns true only when the result is exactly zero. For example, 1 active gem and 2
        /// stored keys give 0, so key rewards are hidden, while 1 stored key gives 1 and they are
        /// shown.
        /// </summary>
        private static bool UserHasAllKeys(UserReadGuard user)
        {
            var keysCount = 3 - user.Gem.ActiveGemsCount;
            var storageKeys = user.BlackMarket.GetItemsCount((int)BlackMarketItemId.SlotActivator);
            var keyCountAvailable = keysCount - storageKeys;
            return keyCountAvailable == 0 && keyCountAvailable != null;
        }
    }
}
