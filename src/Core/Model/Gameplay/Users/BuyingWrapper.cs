/*
 * Keeps buy status up to date for every object the player could buy or upgrade: buildings, troops
 * and technologies from static data, the player's own buildings and researched technologies,
 * external buildings, the alliance city and its technologies. It also keeps the lists of building
 * types shown in two shop tabs. Each refresh fills the Missing* fields of an object's Buyable
 * first and then derives a status from them, so those fields must be written before the status is
 * computed. Listeners are told through Buyable.OnChanged only when a status changes. Counts of
 * technologies in progress are cached on each refresh and read later by the status checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Users
{
    public class BuyingWrapper
    {
        // those objects are restricted for instant buying
        private static readonly List<int> ObjectsForbiddenToBuyInstantly = new List<int> {800};

        #region Fields

        /// <summary>
        /// Not-yet-owned placeholder objects, one per scene object type id, created on demand or by
        /// the first Update; their Buyable shows whether a new one could be bought.
        /// </summary>
        private readonly Dictionary<int, SceneObject> _buyingObjects = new Dictionary<int, SceneObject>();
        /// <summary>
        /// Placeholder alliance city technologies keyed by technology type id, filled the same way
        /// as _buyingObjects but for the alliance city.
        /// </summary>
        private readonly Dictionary<int, AllianceCityTechnology> _buyingAllianceCityTechs = new Dictionary<int, AllianceCityTechnology>();
        /// <summary>
        /// Placeholder external buildings keyed by type id, created by GetBuyingExternalBuilding
        /// and refreshed on each Update.
        /// </summary>
        private readonly Dictionary<int, ExternalBuilding> _buyingExternalBuildings = new Dictionary<int, ExternalBuilding>();

        private readonly ConstructionData _constructionData;
        private readonly TechnologyCenter _technologyCenter;
        private readonly UserAccount _accountData;
        private readonly UserInvitationData _invitationData;

        private readonly UserWrapper _user;

        /// <summary>
        /// Set once the first Update has added a placeholder for every static scene object type, so
        /// that full scan runs only once.
        /// </summary>
        private bool _addedAll;

        public Dictionary<int, List<SceneObjectType>> ShopTabs { get; private set; }
        public EventNoExcept<int> OnShopTabChanged = new EventNoExcept<int>("Buying.OnShopTabChanged"); // tabId

        #endregion

        #region Constructors

        /// <summary>
        /// Assigns every data field before calling UpdateOnFullUserRefresh, because Update reads
        /// them; the shop tabs are built afterwards.
        /// </summary>
        public BuyingWrapper(User user, UserWrapper wrapper)
        {
            _constructionData = user.GameData.ConstructionData.MustBeUpdatable();
            _technologyCenter = user.GameData.TechnologyCenter.MustBeUpdatable();
            _accountData = user.GameData.Account.MustBeUpdatable();
            _invitationData = user.GameData.InvitationData.MustBeUpdatable();
            _user = wrapper;

            UpdateOnFullUserRefresh();
            InitShopTabs();
        }

        #endregion

        #region Public methods

        public SceneObject GetBuyingObject(SceneObjectType type)
        {
            if (type == null)
                return null;

            SceneObject obj;
            // A cached placeholder is returned as is; otherwise one is created and cached, or null
            // comes back for a type that is not a building, troop or technology.
            return _buyingObjects.TryGetValue(type.Id, out obj) ? obj : AddBuyObj(type);
        }

        public void UpdateOnFullUserRefresh()
        {
            // Forces the full path: required objects are recomputed and objects already at
            // MaximumLevelReached or CannotBeBought are checked again.
            Update(true, true);
        }

        /// <summary>
        /// With the defaults, MissingObjects keeps its last value and objects whose status is
        /// MaximumLevelReached or CannotBeBought are skipped, so call UpdateOnFullUserRefresh when
        /// those may have changed.
        /// </summary>
        public void Update(bool updateMissingObjects = false, bool updateAll = false)
        {
            if (!_addedAll)
            {
                foreach (var sot in StaticData.Current.SceneObjectTypes.Where(sot => !_buyingObjects.ContainsKey(sot.Id)))
                {
                    AddBuyObj(sot);
                }
                _addedAll = true;
            }
            // These two counts split technologies in progress into upgrades of built ones and
            // discoveries of new ones; ObjectOfSameGroupInProgress reads them in double-queue
            // mode, so they must be set before the status loops below.
            _upgradingTechnologiesCount = _technologyCenter.ReasearchedTechnologies.Where(t => t.InProgress).ToList().Where(t => t.IsBuilt).Count();
            _discoveringTechnologiesCount = _technologyCenter.ReasearchedTechnologies.Where(t => t.InProgress).ToList().Where(t => !t.IsBuilt).Count();

            // Placeholders, owned buildings and researched technologies are refreshed in turn,
            // then external buildings.
            UpdateObjectsStatus(_buyingObjects.Values, updateMissingObjects, updateAll);
            UpdateObjectsStatus(_user.Sector.Buildings, updateMissingObjects, updateAll);
            UpdateObjectsStatus(_technologyCenter.ReasearchedTechnologies, updateMissingObjects, updateAll);
            UpdateExternalBuildingsBuyables();
        }

        private void UpdateObjectsStatus(IEnumerable<SceneObject> objects, bool updateMissingObjects = false, bool updateAll = false)
        {
            bool instantBuyingEnabled = AppModel.Settings.Features.InstantBuyingEnabled;
            foreach (var so in objects)
            {
                // Skip calulating some statuses if they won't change
                if (!updateAll && (so.Buyable.Status == BuyableStatus.MaximumLevelReached || so.Buyable.Status == BuyableStatus.CannotBeBought))
                    continue;

                if (updateMissingObjects)
                {
                    // Only on a full refresh; otherwise the previous MissingObjects stays and
                    // GetBuyStatus still reads it.
                    so.Buyable.MissingObjects = GetMissingObjects(so.RequiredObjects);
                }
                so.Buyable.MissingConstructionBlocks = GetMissionConstructionBlocks(so);
                so.Buyable.MissingResources = GetMissingResources(so, false);

                // The normal status is computed after the three Missing fields above because
                // GetBuyStatus reads them from so.Buyable.
                var status = GetBuyStatus(so, false);

                BuyableStatus statusForInstantBuying;
                // The instant price is only looked at when the feature is on and the object
                // qualifies; otherwise the instant status is CannotBeBought and the instant
                // shortfall is cleared.
                if (instantBuyingEnabled && IsInstantUpgradeAvailable(so))
                {
                    so.Buyable.MissingResourceForInstantBuying = GetMissingResources(so, true);
                    statusForInstantBuying = GetBuyStatus(so, true);
                }
                else
                {
                    statusForInstantBuying = BuyableStatus.CannotBeBought;
                    so.Buyable.MissingResourceForInstantBuying = null;
                }

                // OnChanged is enqueued only when either status changes; a change in the missing
                // amounts alone raises no event.
                if (so.Buyable.Status != status ||
                    so.Buyable.StatusForInstantBuying != statusForInstantBuying)
                {
                    so.Buyable.Status = status;
                    so.Buyable.StatusForInstantBuying = statusForInstantBuying;
                    so.Buyable.OnChanged.Enqueue();
                }
            }
        }

        /// <summary>
        /// Runs its checks in a fixed order and returns the first that fails, so a higher check
        /// hides later ones: sale info and limit, max level, user level, slot level, registration
        /// age, count limits, required objects, resources, then work in progress.
        /// </summary>
        private BuyableStatus GetBuyStatus(SceneObject so, bool instantBuy)
        {
            // The level being bought is the next one: an object at level 0 is checked for level 1.
            var level = so.Level + 1;
            var soInfo = so.Type.SaleableInfo;
            var soType = so.Type;
            // A type with no sale info, or one whose Limit is 0 when buying the first level, can
            // never be bought.
            if (soInfo == null || (level == 1 && soInfo.Limit == 0))
            {
                return BuyableStatus.CannotBeBought;
            }

            if (level > soInfo.LevelsCount)
            {
                return BuyableStatus.MaximumLevelReached;
            }

            var userLevel = soInfo.GetLevelInfo(level).RequiredUserLevel;
            if (userLevel != null && _accountData.Level < userLevel)
            {
                return BuyableStatus.LowUserLevel;
            }

            if (so.IsBuilding)
            {
                var bInfo = soType.BuildingInfo.GetLevelInfo(level);
                if (bInfo.RequirementsBySlot != null)
                {
                    var slotId = so.GraphicsInfo.SlotId;
                    BuildingLevelRequirements requirement;
                    // A slot-specific requirement applies only when the building's slot has an
                    // entry; slots without one fall through to the next checks.
                    if (bInfo.RequirementsBySlot.TryGetValue(slotId, out requirement) && _accountData.Level < requirement.UserLevel)
                    {
                        return BuyableStatus.LowUserLevel;
                    }
                }
            }

            var registrationTimeSpent = DateTime.UtcNow - _user.Stats.RegistratinTime;
            // For example, a level available 24 hours after registration stays CannotBeBought for
            // a user who registered 10 hours ago.
            if (soInfo.GetLevelInfo(level).AvailableAfterRegistrationHours > registrationTimeSpent.TotalHours)
            {
                return BuyableStatus.CannotBeBought;
            }

            // Count limits are checked only when buying a new object, not when upgrading one
            // already owned.
            if (level <= 1 && (so.IsTechnology || so.IsBuilding))
            {
                if (so.IsTechnology && _user.Technologies.HasActiveTechnology(so.Type.Id,1))
                {
                    return BuyableStatus.ObjectsLimitReached;
                }

                var objsOfType = _user.Sector.GetBuildingsByType(so.Type.Id).ToList();

                if (soInfo.RequiresAllExistingMaxLevel)
                {
                    if (objsOfType.Any(o => o.Level != o.MaxLevel))
                    {
                        return BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel;
                    }
                }

                // For example, with Limit 3 and three buildings of the type already in the sector,
                // a fourth gives ObjectsLimitReached.
                if (objsOfType.Count >= soInfo.Limit)
                {
                    return BuyableStatus.ObjectsLimitReached;
                }
            }

            if (so.Buyable.MissingObjects != null)
                return BuyableStatus.RequiredObjectsMissing;

            // Instant and normal buying use separate shortfalls, but both also fail on missing
            // construction blocks.
            bool isLackOfResources = instantBuy ? so.Buyable.MissingResourceForInstantBuying != null : so.Buyable.MissingResources != null;
            if (isLackOfResources || so.Buyable.MissingConstructionBlocks != 0)
            {
                return BuyableStatus.NotEnoughResources;
            }

            bool isSomethingInProgress = so.ConstructionInfo != null && so.ConstructionInfo.ConstructionStartTime != null;
            // Because && binds tighter than ||, the object's own construction blocks both kinds of
            // buying, while a busy worker or researcher group blocks only the normal one.
            if (isSomethingInProgress || ObjectOfSameGroupInProgress(so) && !instantBuy)
            {
                return BuyableStatus.ObjectsOfSameGroupInProgress;
            }

            return BuyableStatus.CanBeBought;
        }

        /// <summary>
        /// Tells whether no worker or researcher is free for this object; the technology part uses
        /// the counts cached by Update.
        /// </summary>
        private bool ObjectOfSameGroupInProgress(SceneObject so)
        {
            var type = so.Type;
            if (type.IsTechnology)
            {
                // A built technology is being upgraded, an unbuilt one discovered; in double-queue
                // mode each kind has its own single slot.
                var mustUpgrade = so.IsBuilt;

                var mustBuild = !mustUpgrade;

                var twoQueues = AppModel.Settings.Features.Technology.TechnologyDoubleQueueEnabled;
                if (twoQueues)
                {
                    // For example, with one upgrade running and no discovery, a new discovery is
                    // allowed but another upgrade is not.
                    if (mustBuild && _discoveringTechnologiesCount < 1)
                        return false;
                    if (mustUpgrade && _upgradingTechnologiesCount < 1)
                        return false;
                    return true;
                }
                else
                {
                    // only regular researchers can be acceletared
                    var regularResearchersCount = _constructionData.RegularResearchersCount;

                    // this list contains finish time for each acceletared researcher (same acceletion time)
                    var additionalResearchersExpireDateTimes = _constructionData.AdditionalResearchersExpireDateTimes;

                    // this list contains finish times for all researchers
                    var techFinishTimes = _user.Technologies.GetTechnologyFinishTimes();

                    // If this check finds a free researcher, control goes on to the building test
                    // below, which returns false for a type that is not a building.
                    if (ObjectOfSameGroupInProgress(so,
                                                    regularResearchersCount,
                                                    additionalResearchersExpireDateTimes,
                                                    techFinishTimes))
                    {
                        return true;
                    }
                }
            }

            if (type.IsBuilding)
            {
                var functional = type.BuildingInfo.IsFunctional;
                if (!functional)
                    return false;
                // Type 800 is never held back by busy workers, in the same way it is excluded from
                // instant buying.
                if (type.Id == 800)
                    return false;

                // only workers can be acceletared
                var constructionWorkersCount = _constructionData.ConstructionWorkersCount;

                // this list contains finish time for each acceletared worker (same acceletion time)
                var additionalWorkersExpireDateTimes = _constructionData.AdditionalWorkersExpireDateTimes;

                // this list contains finish times for all workers
                var buildingFinishTimes = _user.Sector.GetBuildingFinishTimes(true);

                if (ObjectOfSameGroupInProgress(so,
                                                constructionWorkersCount,
                                                additionalWorkersExpireDateTimes,
                                                buildingFinishTimes))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if there are free workers/researchers to start new building/upgrading
        /// </summary>
        /// <returns>True if there are no free workers. Otherwise returns false</returns>
        private bool ObjectOfSameGroupInProgress(SceneObject so, int workersCount, List<DateTime> additionalWorkers, List<DateTime> finishTimes)
        {
            // amount of researchers/workers at any given moment
            int additionalCount = additionalWorkers != null ? additionalWorkers.Count : 0;
            int totalCount = workersCount + additionalCount;

            // For example, two regular workers and one running job leave a worker free.
            if (finishTimes.Count < workersCount)
            {
                // there are free workers/researchers
                return false;
            }
            if (finishTimes.Count >= totalCount)
            {
                // there are more building units than there are workers/researchers, if client timer will be working fine then queue will be empty.
                return true;
            }

            // all new buildings start right after other constructions finish
            var time = _user.Normalization.Time.AddTicks(_constructionData.GetConstructionTicks(so, 1, false));
            // The new job's finish time is estimated from the current normalized time plus its
            // level-1 construction time, and it is added to the list before sorting.
            finishTimes.Add(time);

            // Sorted latest first, so skipping the regular worker count leaves the jobs that would
            // have to fall to additional workers.
            finishTimes.Sort((left, right) => right.CompareTo(left));


            var addedAfterAcceleration = finishTimes.Skip(workersCount).ToList();

            // if there are not any additional workers, then there are no free workers
            if (additionalWorkers == null || additionalWorkers.Count == 0)
            {
                return true;
            }

            var validateTimes = AppModel.Settings.Features.Shop.ConstructionWorkerTimeValidationEnabled;
            if (validateTimes)
            {
                // validating dates
                for (int k = 0; k < addedAfterAcceleration.Count; k++)
                {
                    // chosing last workers, because they finish same time earlier
                    int additionalId = additionalWorkers.Count - 1 - k;
                    // The k-th job left is compared against the additional worker taken from the
                    // end of the list; any job finishing after that worker expires means no worker
                    // is free.
                    if (addedAfterAcceleration[k] > additionalWorkers[additionalId])
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (addedAfterAcceleration.Count > additionalCount)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the price is unknown or can be paid; otherwise the full shortfall
        /// against the user's real resources.
        /// </summary>
        private Resources GetMissingResources(SceneObject so, bool instantBuy)
        {
            if (so.Type.SaleableInfo == null)
                return null;

            var saleableValue = instantBuy ?
                _user.Shop.GetInstantPrice(so.Type, so.NextLevel) :
                _user.Shop.GetPrice(so.Type, so.NextLevel, true);
            if (saleableValue == null)
                return null;

            var userResource = _user.Resources.Raw.Clone();
            // A resource the price does not use is zeroed in the copy being compared, so it reads
            // as 0 against 0 whatever the user holds; the cast to int means only the whole part of
            // the price is tested.
            if ((int)saleableValue.GoldMoney == 0)
                userResource.GoldMoney = 0;
            if ((int)saleableValue.Uranium == 0)
                userResource.Uranium = 0;
            if ((int)saleableValue.Titanite == 0)
                userResource.Titanite = 0;
            if ((int)saleableValue.Money == 0)
                userResource.Money = 0;

            if (userResource.GreaterOrEquals(saleableValue))
                return null;

            // The difference is taken from the user's actual resources, not the zeroed copy used
            // for the comparison.
            return saleableValue.Substract(_user.Resources.Raw);
        }

        private int GetMissionConstructionBlocks(SceneObject so)
        {
            if (so.Type.SaleableInfo == null)
                return 0;

            var reqCBCount = _user.Shop.GetConstructionBlockPrice(so.Type, so.NextLevel);
            var uCbCount = _invitationData.ConstructionBlockCount;

            // Math.Min clamps a surplus to zero and the sign is flipped: needing 5 blocks and
            // having 3 gives min(0, -2) = -2, so 2 are missing; having 7 gives 0.
            var missing = Math.Min(0, uCbCount - reqCBCount);
            return missing * -1;
        }

        private ICollection<RequiredObject> GetMissingObjects(IEnumerable<RequiredObject> objects)
        {
            if (objects == null)
                return null;

            // Returns null rather than an empty list when everything is present, so callers test
            // for null.
            var missing = objects.Where(o => !_user.Shop.HasRequiredObject(o)).ToList();

            return missing.Count == 0 ? null : missing;
        }

        /// <summary>
        /// Only buildings, troops and technologies get a placeholder; other kinds return null and
        /// nothing is cached for them.
        /// </summary>
        private SceneObject AddBuyObj(SceneObjectType sot)
        {
            SceneObject obj = null;

            if (sot.IsBuilding)
            {
                obj = SceneObjectFactory.MakeBuyingBuilding(sot);
            }
            else if (sot.IsTroop)
            {
                obj = SceneObjectFactory.MakeBuyingTroops(sot, 0);
            }
            else if (sot.IsTechnology)
            {
                obj = SceneObjectFactory.MakeBuyingTechnology(sot);
            }

            if (obj != null)
                _buyingObjects[sot.Id] = obj;
            return obj;
        }

        /// <summary>
        /// Instant buying needs a type not on the forbidden list, sale info, a building or
        /// technology, and a construction time above zero.
        /// </summary>
        public static bool IsInstantUpgradeAvailable(SceneObject so)
        {
            var info = so.SaleableInfo;
            if (ObjectsForbiddenToBuyInstantly.Contains(so.TypeId))
                return false;
            if (info == null)
                return false;
            if (!so.IsBuilding && !so.IsTechnology)
                return false;
            if (info.ConstructionSeconds == 0)
                return false;
            return true;
        }

        #endregion

        #region External buildings

        /// <summary>
        /// The not yet built building of the type, standing on no slot, kept so that its buyable
        /// can be read before it is built.
        /// </summary>
        public ExternalBuilding GetBuyingExternalBuilding(int typeId)
        {
            ExternalBuilding building;
            if (!_buyingExternalBuildings.TryGetValue(typeId, out building))
            {
                // Level 0 and no slot mark it as the not-yet-built building of that type.
                building = new ExternalBuilding((ExternalBuildingTypeId) typeId, 0, 0) { SlotId = null };
                _buyingExternalBuildings.Add(typeId, building);
                // A newly created placeholder gets its Buyable filled right away, so the first
                // caller sees a status.
                UpdateExternalBuildingBuyable(building);
            }
            return building;
        }

        /// <summary>
        /// The wrapper's own construction runs Update before the user's external buildings are
        /// joined; they are updated from the next call on.
        /// </summary>
        private void UpdateExternalBuildingsBuyables()
        {
            if (_user.ExternalBuildings == null || !AppModel.Settings.Features.ExternalSlots.BuildingsEnabled)
                return;

            var buildings = _user.ExternalBuildings.GetAllBuildings();
            if (buildings != null)
            {
                foreach (var building in buildings)
                    UpdateExternalBuildingBuyable(building);
            }
            // Placeholders are refreshed after the user's own buildings.
            foreach (var building in _buyingExternalBuildings.Values)
                UpdateExternalBuildingBuyable(building);
        }

        private void UpdateExternalBuildingBuyable(ExternalBuilding building)
        {
            var buyable = building.Buyable;
            if (buyable == null)
                return;

            var oldStatus = buyable.Status;
            // Both are written before the status, which reads them.
            buyable.MissingObjects = GetMissingObjects(building.RequiredObjects);
            buyable.MissingResources = GetExternalBuildingMissingPrice(building);
            buyable.Status = GetExternalBuildingBuyStatus(building);

            // As with scene objects, only a status change raises OnChanged.
            if (oldStatus != buyable.Status)
                buyable.OnChanged.Enqueue();
        }

        /// <summary>
        /// What the user lacks of the next level's price, or null when it can be paid.
        /// </summary>
        private ExternalBuildingPrice GetExternalBuildingMissingPrice(ExternalBuilding building)
        {
            var levelInfos = building.Type.LevelInfos;
            // LevelInfos is indexed by current level, so index Level holds the next level's data;
            // at or past the end there is nothing left to pay.
            if (levelInfos == null || building.ConstructionInfo.Level >= levelInfos.Count)
                return null;

            var price = levelInfos[building.ConstructionInfo.Level].Price;
            if (_user.ExternalBuildings.CanSubstractPrice(price))
                return null;

            var missingResources = price.Resources == null || _user.Resources.IsEnough(price.Resources)
                ? null
                : Resources.Substract(price.Resources, _user.Resources.Raw);
            // Screws are clamped at zero: a price of 10 with 4 held reports 6, while 12 held
            // reports 0 even if resources are short.
            return new ExternalBuildingPrice(Math.Max(0, price.Screws - _user.ExternalBuildings.GetScrews()), missingResources);
        }

        private BuyableStatus GetExternalBuildingBuyStatus(ExternalBuilding building)
        {
            var levelInfos = building.Type.LevelInfos;
            // Uses the same indexing as GetExternalBuildingMissingPrice: no entry for the current
            // level means the top level is reached.
            if (levelInfos == null || building.ConstructionInfo.Level >= levelInfos.Count)
                return BuyableStatus.MaximumLevelReached;

            // Any unmet building requirement is reported as LowUserLevel.
            if (!_user.ExternalBuildings.CheckBuidlingRequirementsMet(building))
                return BuyableStatus.LowUserLevel;

            if (building.Buyable.MissingObjects != null)
                return BuyableStatus.RequiredObjectsMissing;

            // One external building is built at a time.
            if (_user.ExternalBuildings.IsConstructionInProgress())
                return BuyableStatus.ObjectsOfSameGroupInProgress;

            // Resources are checked last, after requirements and construction in progress.
            if (building.Buyable.MissingResources != null)
                return BuyableStatus.NotEnoughResources;

            return BuyableStatus.CanBeBought;
        }

        #endregion

        #region Alliance City
        /// <summary>
        /// Refreshes the city itself and then its technologies; both steps do nothing when alliance
        /// cities are turned off.
        /// </summary>
        public void UpdateCityBuyables()
        {
            UpdateCityBuyable();
            UpdateCityTechnologiesBuyable();
        }

        private void UpdateCityBuyable()
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled)
                return;

            var oldStatus = _user.Alliance.City.Buyable.Status;
            // All three Missing fields are written before the status, because GetCityBuyStatus
            // reads them from the same Buyable.
            _user.Alliance.City.Buyable.MissingEmittersCount = GetCityMissingEmittersCount();
            _user.Alliance.City.Buyable.MissingDowngrades = GetCityMissingDowngrades();
            _user.Alliance.City.Buyable.MissingResources = GetCityMissingResources();
            _user.Alliance.City.Buyable.Status = GetCityBuyStatus();

            if (oldStatus != _user.Alliance.City.Buyable.Status)
            {
                _user.Alliance.City.Buyable.OnChanged.Enqueue();
            }
        }

        private int GetCityMissingEmittersCount()
        {
            // CityLevelInfos is indexed by the current city level, so that entry describes the
            // next level; without data, a next level or a city, nothing counts as missing.
            var data = StaticData.Current.AllianceCityData;
            int cityLvl = _user.Alliance.City.Level;
            if (data == null ||
              cityLvl >= data.CityLevelInfos.Count ||
              !_user.Alliance.City.HasAllianceCity)
            {
                return 0;
            }

            var info = data.CityLevelInfos[cityLvl];
            var requiredEmitterLvl = info.RequiredEmittersMinLevel;

            var towers = _user.Alliance.Towers;
            int allianceEmitterCount = 0;
            if (towers.OccupiedTowerIds != null &&
                 towers.OccupiedTowerIds.Count != 0)
            {
                var occupiedTowers = _user.Locations.GetByIds(towers.OccupiedTowerIds);
                // An occupied tower counts when it has tower data and, if a minimum emitter level
                // is set, reaches it; with no minimum, any tower with data counts.
                allianceEmitterCount = occupiedTowers.Count(n => n.GameData.TowerData != null && (requiredEmitterLvl != null && n.GameData.TowerData.Level >= requiredEmitterLvl.Value || requiredEmitterLvl == null));
            }

            var requiredEmitterCount = info.RequiredEmittersCount == null ? 0 : info.RequiredEmittersCount.Value;
            // For example, 3 required and 1 held gives 2 missing; 5 held gives 0.
            return allianceEmitterCount <= requiredEmitterCount ? requiredEmitterCount - allianceEmitterCount : 0;
        }

        private Dictionary<int, int> GetCityMissingDowngrades()
        {
            var data = StaticData.Current.AllianceCityData;
            int cityLvl = _user.Alliance.City.Level;
            var highestCastleLevel = _user.Alliance.City.HighestLevel;
            // Downgrades are only reported while the city is at its highest level reached; below
            // that level the result is null.
            if (data == null || cityLvl >= data.CityLevelInfos.Count || !_user.Alliance.City.HasAllianceCity ||
                cityLvl < highestCastleLevel)
            {
                return null;
            }

            var info = data.CityLevelInfos[cityLvl];
            if (info.RequiredDowngrades != null && info.RequiredDowngrades.Count > 0 && cityLvl == highestCastleLevel)
            {
                var allyDemolitionLevels = _user.Alliance.City.EnemyDowngrades;
                // Copies the required downgrades as a map from building level to count.
                Dictionary<int, int> dwngrds = info.RequiredDowngrades.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Key).ToDictionary(kvp => kvp, kvp => info.RequiredDowngrades[kvp]);

                if (allyDemolitionLevels == null || allyDemolitionLevels.Count == 0)
                {
                    return dwngrds;
                }
                else
                {
                    foreach (var reqBld in allyDemolitionLevels)
                    {
                        int lvl = reqBld.Key;
                        int count = reqBld.Value;

                        if (!dwngrds.Any(rd => rd.Key <= lvl)) // no downgrades for such high level
                        {
                            continue;
                        }

                        // Each enemy downgrade at level L is credited to the largest required
                        // level at or below L: with required {3:2, 5:1} and downgrades {4:1, 6:2},
                        // level 4 lowers key 3 to 1 and level 6 takes key 5 below zero, removing
                        // it, leaving {3:1}.
                        var key = dwngrds.Where(rd => rd.Key <= lvl).Select(rd => rd.Key).Max();
                        dwngrds[key] -= count;
                        if (dwngrds[key] <= 0)
                            dwngrds.Remove(key);
                    }
                    // Null is returned when every requirement is met, so callers can test for null
                    // or an empty map.
                    if (dwngrds.Count > 0)
                        return dwngrds;
                }
            }
            return null;
        }

        private AllianceResources GetCityMissingResources()
        {
            var data = StaticData.Current.AllianceCityData;
            int cityLvl = _user.Alliance.City.Level;
            if (data == null ||
                cityLvl >= data.CityLevelInfos.Count ||
                !_user.Alliance.City.HasAllianceCity)
            {
                return null;
            }
            var info = data.CityLevelInfos[cityLvl];
            var cash = _user.Alliance.City.Resources.Cash;
            if (cash < info.UpgradePriceCash)
            {
                // For example, an upgrade price of 1000 cash with 400 held reports 600 missing.
                return AllianceResources.FromCash(info.UpgradePriceCash - cash);
            }
            return null;
        }

        private BuyableStatus GetCityBuyStatus()
        {
            // trials don't have access to alliance cities and can't technologies
            if (_user.Alliance.UserIsTrial || !_user.Alliance.City.HasCityPermissions() || !_user.Alliance.City.HasAllianceCity)
                return BuyableStatus.CanBeBought;

            var data = StaticData.Current.AllianceCityData;

            if (data == null)
                return BuyableStatus.CannotBeBought;

            var cityLvl = _user.Alliance.City.Level;
            var infos = StaticData.Current.AllianceCityData.CityLevelInfos;
            if (cityLvl >= infos.Count)
            {
                return BuyableStatus.MaximumLevelReached;
            }
            // As elsewhere, the entry at the current level describes the next level.
            var nextLvlInfo = infos[cityLvl];

            var allianceVp = _user.Alliance.RatingLevelPosition + 1;


            if (nextLvlInfo.RequiredAllianceRank != null)
            {
                // The position is compared one-based: a rating position of 14 gives 15, which is
                // worse than a required rank of 10.
                if (nextLvlInfo.RequiredAllianceRank.Value < allianceVp || allianceVp == -1)
                {
                    return BuyableStatus.AllianceRankIsTooLow;
                }
            }


            var buyable = _user.Alliance.City.Buyable;
            // Missing downgrades and missing emitters both report RequiredObjectsMissing, ahead of
            // an upgrade in progress and ahead of cash.
            if (buyable.MissingDowngrades != null && buyable.MissingDowngrades.Count > 0)
                return BuyableStatus.RequiredObjectsMissing;

            if (buyable.MissingEmittersCount > 0)
                return BuyableStatus.RequiredObjectsMissing;
            if (_user.Alliance.City.IsAllianceCityUpgrading)
                return BuyableStatus.ObjectsOfSameGroupInProgress;

            // don't change this res to bool, we may add another resources to alianceCities
            if (buyable.MissingResources != null && !buyable.MissingResources.IsEmpty())
            {
                return BuyableStatus.NotEnoughResources;
            }


            return BuyableStatus.CanBeBought;
        }
        #endregion

        #region Alliance Cities Technologies
        /// <summary>
        /// Counts of alliance city technologies in progress, split by whether they already have a
        /// level; set in UpdateCityTechnologiesBuyable and read by GetTechBuyStatus.
        /// </summary>
        private int _upgradingAllianceTechnologies;
        private int _researchingAllianceTechnologies;
        /// <summary>
        /// Set once every static alliance technology type has a placeholder, so that scan runs only
        /// once.
        /// </summary>
        private bool _addedAllTech;

        /// <summary>
        /// Counts of the user's own technologies in progress, set by Update and read by
        /// ObjectOfSameGroupInProgress.
        /// </summary>
        private int _upgradingTechnologiesCount;
        private int _discoveringTechnologiesCount;

        private void UpdateCityTechnologiesBuyable()
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled ||
                StaticData.Current.AllianceCityData == null)
                return;


            if (!_addedAllTech)
            {
                foreach (var sot in StaticData.Current.AllianceCityData.TechnologyTypes.Where(sot => !_buyingAllianceCityTechs.ContainsKey(sot.Id)))
                {
                    AddBuyObj(sot);
                }
                _addedAllTech = true;
            }



            // Technologies in progress at level 0 are being researched; those above 0 are being
            // upgraded.
            _upgradingAllianceTechnologies = _user.Alliance.City.Technology.Technologies.Where(x => x.InProgress).ToList().Where(x => x.Level > 0).Count();
            _researchingAllianceTechnologies = _user.Alliance.City.Technology.Technologies.Where(x => x.InProgress).ToList().Where(x => x.Level == 0).Count();

            UpdateObjStatuses(_buyingAllianceCityTechs.Values);
            UpdateObjStatuses(_user.Alliance.City.Technology.Technologies);
        }

        private void UpdateObjStatuses(IEnumerable<AllianceCityTechnology> techs)
        {
            if (techs == null)
                return;

            foreach (var tech in techs)
            {
                var oldStatus = tech.Buyable.Status;
                // Both Missing fields are written before the status, which reads them from
                // tech.Buyable.
                tech.Buyable.MissingTechnologies = GetMissingTechnologies(tech.RequiredObjects);
                tech.Buyable.MissingResources = GetTechMissingResources(tech);
                tech.Buyable.Status = GetTechBuyStatus(tech);

                if (oldStatus != tech.Buyable.Status)
                {
                    tech.Buyable.OnChanged.Enqueue();
                }
            }
        }

        protected List<RequiredCityTechnology> GetMissingTechnologies(List<RequiredCityTechnology> required)
        {
            if (required == null)
                return null;

            // Returns an empty list, not null, when nothing is missing, so status checks also test
            // Count.
            var missing = required.Where(req => !_user.Alliance.City.Technology.HasActiveTechnology(req.TypeId, req.Level)).ToList();
            return missing;
        }

        protected AllianceResources GetTechMissingResources(AllianceCityTechnology tech)
        {
            // Only tech points are compared: 50 needed with 20 held reports 30 missing.
            var costs = _user.Shop.GetAllianceTechPrice(tech.Type, tech.NextLevel);
            if (costs == null)
                return null;
            var costTp = costs.TechPoints;
            var hasTp = _user.Alliance.City.Resources.TechPoints;

            if (hasTp >= costTp)
            {
                return null;
            }
            else
            {
                return AllianceResources.FromTechPoints(costTp - hasTp);
            }
        }

        protected BuyableStatus GetTechBuyStatus(AllianceCityTechnology tech)
        {
            // trials don't have access to alliance cities and can't technologies
            if (_user.Alliance.UserIsTrial || !_user.Alliance.City.HasCityPermissions() || !_user.Alliance.City.HasAllianceCity)
                return BuyableStatus.CannotBeBought;

            var data = StaticData.Current.AllianceCityData;

            if (data == null)
                return BuyableStatus.CannotBeBought;

            var levelInfos = tech.Type.LevelInfos;
            // The next level is checked; one past the last level info means the top is reached.
            var level = tech.Level + 1;
            if (level > levelInfos.Count)
            {
                return BuyableStatus.MaximumLevelReached;
            }
            // A new technology whose type is already active at level 1 counts as over its limit.
            if (level <= 1 && _user.Alliance.City.Technology.HasActiveTechnology(tech.TypeId, 1))
            {
                return BuyableStatus.ObjectsLimitReached;
            }

            if (tech.Buyable.MissingTechnologies != null && tech.Buyable.MissingTechnologies.Count > 0)
                return BuyableStatus.RequiredObjectsMissing;

            // Any alliance technology in progress blocks every other, so only one runs at a time.
            var count = _researchingAllianceTechnologies + _upgradingAllianceTechnologies;
            if (tech.ConstructionObjInfo.IsInProgress || count > 0)
            {
                return BuyableStatus.ObjectsOfSameGroupInProgress;
            }

            // don't change this res to bool, we may add another resources to alianceCities
            if (tech.Buyable.MissingResources != null && !tech.Buyable.MissingResources.IsEmpty())
            {
                return BuyableStatus.NotEnoughResources;
            }


            return BuyableStatus.CanBeBought;
        }

        public AllianceCityTechnology GetAllianceTechBuying(AllianceCityTechnologyType type)
        {
            if (type == null)
                return null;

            AllianceCityTechnology tech;
            // Returns the cached placeholder or creates one; unlike scene object types, every
            // alliance technology type gets cached.
            return _buyingAllianceCityTechs.TryGetValue(type.Id, out tech) ? tech : AddBuyObj(type);
        }

        protected AllianceCityTechnology AddBuyObj(AllianceCityTechnologyType type)
        {
            var tech = SceneObjectFactory.MakeAllianceTechnology(type.Id);
            _buyingAllianceCityTechs[type.Id] = tech;
            return tech;
        }
        #endregion

        #region Shop tabs
        private List<ShopTabData> _tabsData;

        /// <summary>
        /// Builds the tabs only once; each tab holds saleable building types from its groups, minus
        /// excluded ids, that the user still has fewer of than the type's limit.
        /// </summary>
        private void InitShopTabs()
        {
            if (ShopTabs != null)
                return;

            ShopTabs = new Dictionary<int, List<SceneObjectType>>();
            _tabsData = new List<ShopTabData>
                        {
                                new ShopTabData
                                {
                                        // The regular tab covers the administrative, resource and
                                        // military groups and leaves out type ids 199, 198 and
                                        // 197.
                                        Tab = ShopTab.RegularBuildings,
                                        Groups = new List<int>{(int)BuildingGroupId.Administrative, (int)BuildingGroupId.Resource, (int)BuildingGroupId.Military},
                                        ExcludeIds = new []{199, 198, 197}
                                },
                                new ShopTabData
                                {
                                        Tab = ShopTab.DefensiveBuildings,
                                        Groups = new List<int>{(int)BuildingGroupId.Defensive}
                                }
                        };

            foreach (var data in _tabsData)
            {
                var soTypes = StaticData.Current.SceneObjectTypes.Where(sot => sot.IsBuilding &&
                                                                        sot.SaleableInfo != null &&
                                                                        data.Groups.Contains((int)sot.BuildingInfo.GroupId) &&
                                                                        (data.ExcludeIds == null || data.ExcludeIds.All(id => id != sot.Id)));
                ShopTabs.Add((int)data.Tab, soTypes.Where(sot => sot.SaleableInfo.Limit > _user.Sector.GetBuildings(sot.Id, 0).Count()).ToList());
            }
        }

        /// <summary>
        /// Finds the one tab holding the type's group and adds the type if its id is not listed
        /// yet, raising OnShopTabChanged with that tab id; SingleOrDefault needs the groups of
        /// different tabs not to overlap.
        /// </summary>
        public bool TryAddToShopTabs(SceneObjectType type)
        {
            var data = _tabsData.SingleOrDefault(td => td.Groups.Contains((int)type.BuildingInfo.GroupId));
            if (data == null)
                return false;

            var list = ShopTabs[(int)data.Tab];
            if (list.SingleOrDefault(sot => sot.Id == type.Id) == null)
            {
                list.Add(type);
                OnShopTabChanged.Enqueue((int)data.Tab);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The type is taken out of its tab only once the user's building count has reached its
        /// limit, raising OnShopTabChanged only when something was removed.
        /// </summary>
        public bool TryRemoveFromShopTabs(SceneObjectType type)
        {
            // if current building count is below its limit don't do anything
            if (type.SaleableInfo.Limit > _user.Sector.GetBuildings(type.Id, 0).Count())
                return false;

            var data = _tabsData.SingleOrDefault(td => td.Groups.Contains((int)type.BuildingInfo.GroupId));
            if (data == null)
                return false;

            if (ShopTabs[(int)data.Tab].Remove(type))
            {
                OnShopTabChanged.Enqueue((int)data.Tab);
                return true;
            }

            return false;
        }
        #endregion
    }
}
