/*
 * Works out how a quest should be shown and which screen or scene object its action button should
 * lead to. GetQuestType sorts a quest into a broad category from its first completion condition.
 * GetQuestTarget picks a target screen: first from fixed prototype ids, then from the first
 * completion, then from the scene-object type, or through GetAchievementQuestTarget for
 * achievement quests. GetGoToText turns that target into localized button text.
 * RequiredSceneObjectHelper finds the building, technology or troop object a quest refers to,
 * using the user's sector, buying and technology data. The static properties are process-wide
 * state that any caller can set and read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo {

    /// <summary>
    /// Stateless helpers, apart from the three static properties below, which every caller shares
    /// and which are never reset here.
    /// </summary>
    public static class QuestsUtils {
        public static int LastInitedQuestPrototype { get; set; }
        /// <summary>
        /// Null means no building is recommended, and CheckTargetBuilding then answers false for
        /// every id.
        /// </summary>
        public static int? RecommendedQuestBuildingTypeId { get; set; }
        public static int? QuestTechTypeId { get; set; }

        public enum QuestType {
            Achievement,
            ConstructionBuildings,
            ConstructionTechnologies,
            ConstructionTroops,
            RaidAndSimpleLocations,
            Ability,
            DynamicMine
        }

        /// <summary>
        /// Only the first completion is inspected, and the checks run in a fixed order, so the
        /// achievement-style fields win over the construction ones. For example, a first completion
        /// with both ByStats and ByBuilding set is classed as Achievement, not
        /// ConstructionBuildings.
        /// </summary>
        public static QuestType GetQuestType(List<QuestCompletion> completions, Quest quest) {
            // A Robbery-category quest is classed as Achievement before the completions are
            // touched, so its list may be null.
            if (quest.CategoryId == QuestCategoryId.Robbery) return QuestType.Achievement;
            // A null completion list also counts as Achievement. A raid location only counts as
            // Achievement when InitialLocationsCount is set; without it, the raid check further
            // down returns RaidAndSimpleLocations.
            if (completions == null || completions[0].ByStats != null || completions[0].ByClient != null || completions[0].ByServer != null || 
                completions[0].ByBattle != null || completions[0].ByDrawingOrTechnology != null || completions[0].ByBlackMarketItem != null ||
                (completions[0].RaidLocation != null && completions[0].RaidLocation.InitialLocationsCount != null)) {
                return QuestType.Achievement;
            }
            if (completions[0].ByBuilding != null) return QuestType.ConstructionBuildings;
            if (completions[0].ByTechnology != null) return QuestType.ConstructionTechnologies;
            if (completions[0].ByTroops != null) return QuestType.ConstructionTroops;
            if (completions[0].RaidLocation != null) return QuestType.RaidAndSimpleLocations;
            if (completions[0].ByAbility != null) return QuestType.Ability;
            if (completions[0].DynamicMine != null) return QuestType.DynamicMine;
            // Reached only when the first completion has none of the fields checked above.
            throw new Exception("Unknown quest");
        }

        /// <summary>
        /// Screens or actions that a quest button can lead to; None means no specific destination.
        /// </summary>
        public enum QuestTargetType {
            Building,
            BlackMarket,
            BlackmarketTroop,
            BunkerSendTroops,
            BunkerUpgrade,
            Hospital,
            Help,
            Mail,
            Map,
            RadarMines,
            RadarRaidLocations,
            Ratings,
            SimpleTroop,
            Technology,
            UnitShop,
            UnitShopInfantry,
            UnitShopArtillery,
            UnitShopArmored,
            UnitShopAeroSpace,
            UserProfile,
            Settings,
            Embassy,
            SendResources,
            ResourceClicker,
            TutorialQuests,
            BuyDrawing,
            Profile,
            CreateAlliance,
            ViralityForm,
            ScientificCenter,
            ActivateGem,
            CraftGem,
            UpgradeKeep,
            HeroInventory,
            ChangeHero,
            DragonAbilityInfo,
            DragonBattle,
            DragonInfo,
            AllianceCityMap,
            DynamicMine,
            OpenAllianceCity,
            SendAllianceCityReinforcement,
            PersonalDailyQuests,
            AllianceDailyQuests,
            VipDailyQuests,
            CaravansSent,
            None
        }

        /// <summary>
        /// Most targets get the localized go-to prefix plus an action-specific label. Some get only
        /// the start-quest or a dedicated label, with no prefix. Targets not listed, such as
        /// UnitShop, DynamicMine, OpenAllianceCity and the daily-quest targets, fall to the default
        /// and get an empty string, so callers must cope with empty text.
        /// </summary>
        public static string GetGoToText(QuestTargetType questTargetType) {
            // The trailing space separates the prefix from the label appended in each case. A
            // prefix P and label L produce "P L".
            var goToText = string.Format("{0} ", Localizer.Instance.Localize("forms-questInfo-transferToQuestObjectInfo"));
            switch (questTargetType) {
                case QuestTargetType.Building:
                case QuestTargetType.UpgradeKeep:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-buildingQuestAction"));
                case QuestTargetType.Technology:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-technologyQuestAction"));
                case QuestTargetType.SimpleTroop:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-troopQuestAction"));
                case QuestTargetType.Hospital:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-resurrectionQuestAction"));
                case QuestTargetType.Help:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-openHelpQuestAction"));
                case QuestTargetType.BunkerSendTroops:
                case QuestTargetType.BunkerUpgrade:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-bunkerQuestAction"));
                case QuestTargetType.RadarMines:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-locationQuestAction"));
                case QuestTargetType.RadarRaidLocations:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-raidLocationQuestAction"));
                case QuestTargetType.BlackMarket:
                case QuestTargetType.CreateAlliance:
                case QuestTargetType.ViralityForm:
                    // These targets start an action directly, so the text is the bare start-quest
                    // label without the go-to prefix.
                    return Localizer.Instance.Localize("forms-questInfo-startQuest");
                case QuestTargetType.Mail:
                    return Localizer.Instance.Localize("forms-questInfo-startQuest");
                case QuestTargetType.UserProfile:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-profileQuestAction"));
                case QuestTargetType.Ratings:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-ratingQuestAction"));
                case QuestTargetType.UnitShopInfantry:
                case QuestTargetType.UnitShopArtillery:
                case QuestTargetType.UnitShopArmored:
                case QuestTargetType.UnitShopAeroSpace:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-troopsQuestAction"));
                case QuestTargetType.Map:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-globalMapQuestAction"));
                case QuestTargetType.ScientificCenter:
                    return string.Format("{0}{1}", goToText, Localizer.Instance.Localize("controls-questActionButton-scientificCenterAction"));
                case QuestTargetType.Embassy:
                case QuestTargetType.SendResources:
                case QuestTargetType.ResourceClicker:
                case QuestTargetType.TutorialQuests:
                case QuestTargetType.Profile:
                case QuestTargetType.HeroInventory:
                case QuestTargetType.ChangeHero:
                case QuestTargetType.DragonBattle:
                case QuestTargetType.DragonInfo:
                case QuestTargetType.AllianceCityMap:             
                case QuestTargetType.None:
                    return Localizer.Instance.Localize("forms-questInfo-startQuest");
                // Both gem targets share one label with no go-to prefix.
                case QuestTargetType.ActivateGem:
                case QuestTargetType.CraftGem:
                    return Localizer.Instance.Localize("controls-questActionButton-gemsFormAction");
                case QuestTargetType.DragonAbilityInfo:
                    return Localizer.Instance.Localize("controls-questActionButton-dragonAblilityInfo");
                // Any target not matched above returns an empty string, not a localized fallback.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Checks the completion sources in a fixed order: ByServer, ByClient, ByStats, ByBattle,
        /// then ByBlackMarketItem. The first source that is present decides the result, so an
        /// unmapped code inside it returns None rather than moving on to the next source. A null
        /// completion gives None.
        /// </summary>
        public static QuestTargetType GetAchievementQuestTarget(QuestCompletion completion) {
            if (completion == null) return QuestTargetType.None;

            // Several server codes share a target; for example, both bunker codes lead to
            // BunkerSendTroops.
            if (completion.ByServer != null) {
                var completionByServerCode = completion.ByServer.Code;
                switch (completionByServerCode) {
                    case QuestCompletionByServerCode.SendTradingUnitWithResources:
                        return QuestTargetType.SendResources;
                    case QuestCompletionByServerCode.RetrievedTroopsFromBunker:
                    case QuestCompletionByServerCode.SendTroopsToBunker:
                       return QuestTargetType.BunkerSendTroops;
                    case QuestCompletionByServerCode.CaptureMine:
                    case QuestCompletionByServerCode.CollectResourcesFromMine:
                        return QuestTargetType.RadarMines;
                    case QuestCompletionByServerCode.CollectResourcesFromLocalStorage:
                        return QuestTargetType.ResourceClicker;
                    case QuestCompletionByServerCode.ResurrectUnit:
                        return QuestTargetType.Hospital;
                    case QuestCompletionByServerCode.ChangeSectorName:
                        return QuestTargetType.UserProfile;
                    case QuestCompletionByServerCode.CreateAlliance:
                        return QuestTargetType.CreateAlliance;
                    case QuestCompletionByServerCode.CraftGem:
                        return QuestTargetType.CraftGem;
                    case QuestCompletionByServerCode.UserHeroItem:
                    case QuestCompletionByServerCode.UpgradeItem:
                    case QuestCompletionByServerCode.UnsealItem:
                    case QuestCompletionByServerCode.BreakHeroItem:
                        return QuestTargetType.HeroInventory;
                    case QuestCompletionByServerCode.ChangeHero:
                        return QuestTargetType.ChangeHero;
                    default:
                        return QuestTargetType.None;
                }
            }

            if (completion.ByClient != null) {
                switch (completion.ByClient.Code) {
                    case QuestCompletionByClientCode.OpenBlackMarket:
                        return QuestTargetType.BlackMarket;
                    case QuestCompletionByClientCode.OpenMail:
                    // Mail, adviser and battle-report openings all lead to the mail target.
                    case QuestCompletionByClientCode.OpenAdviser:
                    case QuestCompletionByClientCode.OpenBattleReport:
                        return QuestTargetType.Mail;
                    case QuestCompletionByClientCode.OpenProfile:
                        return QuestTargetType.UserProfile;
                    case QuestCompletionByClientCode.OpenRatings:
                        return QuestTargetType.Ratings;
                    case QuestCompletionByClientCode.OpenHelp:
                        return QuestTargetType.Help;
                    case QuestCompletionByClientCode.OpenTowersMap:
                        return QuestTargetType.Map;
                    default:
                        return QuestTargetType.None;
                }
            }

            if (completion.ByStats != null) {
                var statsTypeId = completion.ByStats.StatsTypeId;
                switch (statsTypeId) {
                    case StatsTypeId.TechnologiesLearning:
                    case StatsTypeId.TechnologiesUpgrading:
                        return QuestTargetType.ScientificCenter;
                    case StatsTypeId.InfantryTroopsTraining:
                        return QuestTargetType.UnitShopInfantry;
                    case StatsTypeId.ArmouredTroopsTraining:
                        return QuestTargetType.UnitShopArmored;
                    case StatsTypeId.ArtilleryTroopsTraining:
                        return QuestTargetType.UnitShopArtillery;
                    case StatsTypeId.AerospaceTroopsTraining:
                        return QuestTargetType.UnitShopAeroSpace;
                    case StatsTypeId.AttackingTroopsTraining:
                        return QuestTargetType.UnitShop;
                    case StatsTypeId.SuccessfulIntelligence:
                    case StatsTypeId.SuccessfulAttack:
                        return QuestTargetType.Map;
                    // StatsTypeId.None is mapped explicitly to Ratings, not to
                    // QuestTargetType.None.
                    case StatsTypeId.None:
                        return QuestTargetType.Ratings;
                    case StatsTypeId.DailyQuestCompleted:
                        return QuestTargetType.PersonalDailyQuests;
                    case StatsTypeId.AllianceDailyQuestCompleted:
                        return QuestTargetType.AllianceDailyQuests;
                    case StatsTypeId.VipDailyQuestCompleted:
                        return QuestTargetType.VipDailyQuests;
                    case StatsTypeId.CaravansSent:
                        return QuestTargetType.CaravansSent;
                    default:
                        return QuestTargetType.None;
                }
            }
            
            // A missing OrderId and every order except Bunker give Map. A Bunker order leaves the
            // switch without returning, so control goes on to the black-market check and normally
            // ends at None.
            if (completion.ByBattle != null) {
                if (completion.ByBattle.OrderId != null) {
                    switch (completion.ByBattle.OrderId.Value) {
                        case TroopsOrderId.Bunker:
                            break;
                        case TroopsOrderId.Robbery:
                        case TroopsOrderId.Intelligence:
                            return QuestTargetType.Map;
                        default:
                            return QuestTargetType.Map;
                    }
                } else {
                    return QuestTargetType.Map;
                }
            }


            // Requires a non-empty approved-items list, and only the first approved item is
            // considered. It yields ActivateGem only when that item's static type has chest data;
            // otherwise the result is None.
            if (completion.ByBlackMarketItem != null && completion.ByBlackMarketItem.ItemsApproved != null && completion.ByBlackMarketItem.ItemsApproved.Count != 0) {
                var blackmarketItemId = completion.ByBlackMarketItem.ItemsApproved[0];
                var itemType = StaticData.Current.BlackMarketData.GetType(blackmarketItemId);
                if (itemType == null) return QuestTargetType.None;
                if (itemType.ChestData != null) return QuestTargetType.ActivateGem;
            }
            return QuestTargetType.None;
        }

        /// <summary>
        /// Plain data pairing a building type id with a level.
        /// </summary>
        public class RecommendedQuestBuildingParameters {

            public int BuildingTypeId;
            public int Level;
        }

        /// <summary>
        /// The order of checks is the priority. Fixed prototype ids come first, then the first
        /// completion's raid, dynamic-mine and ability fields, then more fixed ids. Last comes the
        /// scene-object type for ordinary quests, or the achievement mapping when isAchieveQuest is
        /// true.
        /// </summary>
        public static QuestTargetType GetQuestTarget(bool isAchieveQuest, QuestState questState, SceneObjectType type) {
            if (questState.PrototypeId == 215000 || questState.PrototypeId == 215001 || questState.PrototypeId == 70759) {
                return QuestTargetType.Profile;
            }
            if (questState.PrototypeId == 80394) {
                // This prototype leads to Profile only while the social user has no FacebookId;
                // once one is set, it has no target.
                return string.IsNullOrEmpty(Assets.Core.Model.AppModel.Settings.SocialUser.Data.FacebookId) ? QuestTargetType.Profile : QuestTargetType.None;
            }
            if (questState.PrototypeId == 70713 || questState.PrototypeId == 70715) {
                return QuestTargetType.OpenAllianceCity;
            }
            if (questState.PrototypeId == 70714) {
                return QuestTargetType.SendAllianceCityReinforcement;
            }
            if (questState.PrototypeId == 70756) {
                return QuestTargetType.ViralityForm;
            }
            if (questState.PrototypeId == 215002) {
                return QuestTargetType.Embassy;//переход в посольство
            }
            // A prototype id of -1 is handled like a real id and leads to the training screens.
            if (questState.PrototypeId == -1) {
                return QuestTargetType.TutorialQuests;//переход в тренажеры
            }
            if (questState.PrototypeId == 200176) {
                return QuestTargetType.UpgradeKeep;
            }

            // When Completions is null, completion stays null. The checks below guard on
            // hasCompletions, and the achievement branch passes the null on, where
            // GetAchievementQuestTarget returns None.
            var hasCompletions = questState.Completions != null;
            var completion = hasCompletions ? questState.Completions[0] : null;
            if (hasCompletions && completion.RaidLocation != null) {
                return QuestTargetType.RadarRaidLocations;
            }
            if (hasCompletions && completion.DynamicMine != null) {
                return QuestTargetType.DynamicMine;
            }
            if (hasCompletions && completion.ByAbility != null) {
                return QuestTargetType.DragonAbilityInfo;
            }
            if (questState.PrototypeId == 6002 || questState.PrototypeId == 6002) {
                return QuestTargetType.DragonBattle;
            }
            if ((questState.PrototypeId == 6004) || (questState.PrototypeId == 6005)) {
                return QuestTargetType.DragonInfo;
            }
            // For non-achievement quests the target comes from the scene-object type. A null type
            // gives None. Buildings give Building, except type id 150, which gives BunkerUpgrade.
            // Technologies give Technology and troops give SimpleTroop. Any other type falls
            // through to None below.
            if (!isAchieveQuest) {
                if (type == null) return QuestTargetType.None;
                if (type.IsBuilding) {
                    if (type.Id == 150) {
                        return QuestTargetType.BunkerUpgrade;
                    }
                    return QuestTargetType.Building;
                }
                if (type.IsTechnology) {
                    return QuestTargetType.Technology;
                }
                if (type.IsTroop) {
                    return QuestTargetType.SimpleTroop;
                }
            } else {
                return GetAchievementQuestTarget(completion);
            }
            return QuestTargetType.None;
        }

        /// <summary>
        /// Chooses the slot a build wizard should use. An empty target slot is kept, and so is a
        /// slot whose building is still in progress with type sotId. In every other case the sector
        /// is asked for a slot for sotId. For example, if the slot holds a finished building of
        /// type sotId, InProgress is false, so GetTargetSlot(sotId) is returned.
        /// </summary>
        public static int? SetSlotForWizard(UserReadGuard user, int targetSlot, int sotId) {
            SceneObject buildingOnSlot = user.Sector.GetBuildingOnSlot(targetSlot);
            if (buildingOnSlot != null) {
                if ((!buildingOnSlot.InProgress) || buildingOnSlot.TypeId != sotId) {
                    return user.Sector.GetTargetSlot(sotId);
                }
            }
            return targetSlot;
        }


        /// <summary>
        /// Compares the given type id against the shared recommendation set elsewhere; a null
        /// recommendation gives false.
        /// </summary>
        public static bool CheckTargetBuilding(int targetBuilding) {
            return RecommendedQuestBuildingTypeId == null ? false : targetBuilding == RecommendedQuestBuildingTypeId.Value;
        }
    }

    /// <summary>
    /// Resolves the scene object a building, technology or troop quest points at, using the user's
    /// read guard for sector, buying and technology data.
    /// </summary>
    public static class RequiredSceneObjectHelper {
        /// <summary>
        /// Returns null when there is no state, no completions or no building completion. New and
        /// Completed quests resolve to the purchasable object of the required type. InProgress
        /// quests try to point at an existing building first. Any other state gives null.
        /// </summary>
        public static SceneObject GetConstructionQuestSceneObject(UserReadGuard user, QuestState state) {
            if (state == null || state.Completions == null) {
                return null;
            }

            var completion = user.Quests.GetCompletionByBuilding(state);

            if (completion == null) {
                return null;
            }

            switch (state.StateId) {
                case QuestStateId.New:
                case QuestStateId.Completed:
                    return user.Buying.GetBuyingObject(StaticData.GetObjectType(completion.SotId));
                case QuestStateId.InProgress:
                    // When a single building is required, the sector's highest-level building of
                    // that type within the required level is used, if any. Otherwise the
                    // purchasable object is used.
                    if (completion.CountRequired == 1) {
                        var building = user.Sector.GetBuildingWithMaxLevel(completion.SotId, 0, completion.Level);
                        return building ?? user.Buying.GetBuyingObject(StaticData.GetObjectType(completion.SotId));
                    }

                    var so = user.Buying.GetBuyingObject(StaticData.GetObjectType(completion.SotId));
                    // Only building types continue; a non-building purchasable object gives null.
                    if (!(so.Type.IsBuilding)) {
                        return null;
                    }

                    // For a required level above 1, the highest building at or below level minus
                    // one is picked, since that is the one to upgrade next. For example, required
                    // level 3 with owned levels 1, 2 and 4 keeps 1 and 2 and returns the level-2
                    // building. With no match, the purchasable object is returned.
                    if (completion.Level > 1) {
                        var currentLevelBuilding = user.Sector.GetBuildings(completion.SotId, 1).Where(so1 => so1.Level <= completion.Level - 1).OrderByDescending(so2 => so2.Level).FirstOrDefault();
                        return currentLevelBuilding ?? so;
                    }

                    return so;
            }
            return null;
        }

        /// <summary>
        /// Unlike the construction variant, only the state is null-checked. The technology
        /// completion then gives the SotId used to index the user's technologies.
        /// </summary>
        public static SceneObject GetTechnologyQuestSceneObject(UserReadGuard user, QuestState state) {
            if (state == null) {
                return null;
            }
            var completion = user.Quests.GetCompletionByTechnology(state);
            if (completion == null) {
                return null;
            }
            return user.Technologies[completion.SotId];
        }

        public static SceneObject GetTroopsQuestSceneObject(UserReadGuard user, SceneObjectType scType) {
            return user.Buying.GetBuyingObject(scType);
        }

        /// <summary>
        /// All three completion kinds are fetched first, but building takes priority, then
        /// technology, then troops. A quest with both building and troop completions therefore
        /// resolves to the building. If none is present, the result is null.
        /// </summary>
        public static SceneObject GetRequiredSceneObject(UserReadGuard user, QuestState state) {
            if (state == null || state.Completions == null) {
                return null;
            }
            var buildingCompletion = user.Quests.GetCompletionByBuilding(state);
            var troopsCompletion = user.Quests.GetCompletionByTroops(state);
            var techCompletion = user.Quests.GetCompletionByTechnology(state);

            if (buildingCompletion != null) {
                return GetConstructionQuestSceneObject(user, state);
            }
            if (techCompletion != null) {
                int sotId = techCompletion.SotId;
                return user.Technologies[sotId];
            }
            if (troopsCompletion != null) {
                // The troop type id is cast to int to look up its static object type, and the
                // result is the purchasable object for that type.
                return user.Buying.GetBuyingObject(StaticData.GetObjectType((int) troopsCompletion.TroopsTypeId));
            }
            return null;
        }
    }
}
