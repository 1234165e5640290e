/*
 * Fills the view-model contexts behind a building info form: sale and upgrade pricing, defensive
 * building controls, required objects, local resource storage and statue achievement progress.
 * Each context is filled by a Set call that takes a read guard or a UserRef. The two
 * RefreshableContext types keep only a UserRef and resolve the scene object or quest state again
 * on each refresh. The SimpleContext types copy values once, when Set runs. The repair, improve
 * and collect handlers act on the refs stored by Set, so Set must run before them.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
using System.Collections.Generic;


namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingSaleInfoContext : SimpleContext
    {
        public readonly StringProperty ConstructionTimeTitle = new StringProperty();
        public readonly StringProperty ConstructionSeconds = new StringProperty();
        public readonly IntProperty RequiredUserLevel = new IntProperty();
        public readonly ResourcesContext Price = new ResourcesContext();
        public readonly ResourcesContext InstantPrice = new ResourcesContext();
        public readonly IntProperty Experience = new IntProperty();
        public readonly BoolProperty IsFree = new BoolProperty();


        /// <summary>
        /// Prices the building's NextLevel. It returns before touching any property when that level
        /// is out of range or has no level info, so the properties keep whatever they held before.
        /// RequiredUserLevel is also left unchanged when the level info has no requirement.
        /// </summary>
        public void Set(UserReadGuard user, SceneObject sceneObject, UserRef<SceneObject> currentRobotRef)
        {
            SaleableTypeInfo saleableInfo = sceneObject.Type.SaleableInfo;
            int levelToGetPrice = sceneObject.NextLevel;
            // A level equal to LevelInfos.Length passes this check; GetLevelInfo and the null
            // check below decide whether such a level has data.
            if (levelToGetPrice < 0 || levelToGetPrice > saleableInfo.LevelInfos.Length)
            {
                return;
            }
            SaleableLevelInfo levelInfo = saleableInfo.GetLevelInfo(levelToGetPrice);
            if (levelInfo == null)
            {
                return;
            }
            ConstructionSeconds.Set(GetConstructionSeconds(user, sceneObject));
            ConstructionTimeTitle.SetLocalizedValue(GetConstructionTimeTitle(user, sceneObject));
            Experience.Set(user.Experience.GetPoints(sceneObject, true));
            // The building counts as free when the level's own listed price is empty, even though
            // the price shown by SetResourcePrice comes from the shop.
            IsFree.Set(levelInfo.Price.IsEmpty());
            SetResourcePrice(user, sceneObject, levelInfo, currentRobotRef);
            if (levelInfo.RequiredUserLevel != null)
            {
                RequiredUserLevel.Set(levelInfo.RequiredUserLevel.Value);
            }
        }


        /// <summary>
        /// Trace of the condition: level 0 always gets the construction key; level 1 gets it only
        /// when CheckLocalStorage returns true; level 2 and above always get the upgrade key,
        /// because the two halves then need opposite CheckLocalStorage results.
        /// </summary>
        private static string GetConstructionTimeTitle(UserReadGuard user, SceneObject sceneObject)
        {
            bool isStorageEmpty = user.Construction.CheckLocalStorage(sceneObject);

            return (sceneObject.Level == 0 || isStorageEmpty) && (sceneObject.Level <= 1 || !isStorageEmpty) ? "forms-buildingInfo-saleInfo-construcrionTime" : "forms-buildingInfo-saleInfo-upgradeTime";
        }


        /// <summary>
        /// Despite the name, this returns display text: the formatted construction time, or the
        /// localized immediate-upgrade text when the shop data gives zero ticks.
        /// </summary>
        private static string GetConstructionSeconds(UserReadGuard user, SceneObject sceneObject)
        {
            TimeSpan constructionTime = TimeSpan.FromTicks(user.ConstructionData.GetConstructionTicks(sceneObject, 0));

            return constructionTime != TimeSpan.Zero ? constructionTime.GetDateTimeString(DateFormatModes.ThreeValues) : Localizer.Instance.Localize("forms-buildingInfo-immediatelyUpgrade");
        }


        /// <summary>
        /// Fills Price, and fills InstantPrice only when an instant upgrade is available, so
        /// InstantPrice keeps older values otherwise.
        /// </summary>
        private void SetResourcePrice(UserReadGuard user, SceneObject sceneObject, SaleableLevelInfo levelInfo, UserRef<SceneObject> currentRobotRef)
        {
            Resources price = user.Shop.GetPrice(sceneObject.Type, sceneObject.NextLevel, true);
            string noneZero = string.Empty;


            AdditionalResources addResObj = AdditionalResources.GetAdditionalResources(levelInfo);


            Resources outstandingResources;
            // When a robot is being replaced, the level 1 shop price of its type is refunded. The
            // suffix is built before the subtraction, so it shows the gross and refund gold: gold
            // 500 and a 200 refund give " (500 - 200)" and a net price of 300. The shortfall is
            // then worked out against the user's raw resources from that net price, instead of the
            // Buyable shortfall.
            if (!currentRobotRef.IsNull)
            {
                Resources back = user.Shop.GetPrice(currentRobotRef.Get(user).Type, 1, true);
                noneZero = string.Format(" ({0} - {1})", price.GoldMoney, back.GoldMoney);
                price = Resources.Substract(price, back);
                outstandingResources = Resources.Substract(price, user.Resources.Raw);
            }
            else
                outstandingResources = sceneObject.Buyable.MissingResources;

            // Missing construction blocks are passed as an extra resource line, with zeros for the
            // other three counts, to both the regular price and the instant price.
            AdditionalResources missingObject = new AdditionalResources(sceneObject.Buyable.MissingConstructionBlocks, 0, 0, 0);

            Price.Set(user, price, noneZero, outstandingResources, 0, addResObj, missingObject);
            if (BuildingInfoHelper.IsInstantUpgradeAvailable(user, sceneObject))
            {
                Resources instantPrice = user.Shop.GetInstantPrice(sceneObject.Type, sceneObject.NextLevel);
                InstantPrice.Set(user, instantPrice, string.Empty, sceneObject.Buyable.MissingResourceForInstantBuying, 0, addResObj, missingObject);
            }
        }
    }


    public class DefenceBuildingControlsContext : SimpleContext
    {
        public readonly BoolProperty IsBroken = new BoolProperty();
        public readonly BoolProperty ImproveButtonVisibility = new BoolProperty();


        private UserRef<SceneObject> _soRef;


        /// <summary>
        /// The upgrade button is hidden for broken buildings and for the robot type chosen by
        /// GetTypeIdOfLastDefBuilding.
        /// </summary>
        public void Set(UserReadGuard user, SceneObject so)
        {
            _soRef = new UserRef<SceneObject>(user, so);
            IsBroken.Set(so.BuildingInfo.Broken);
            ImproveButtonVisibility.Set(so.TypeId!=GetTypeIdOfLastDefBuilding(user) && !so.BuildingInfo.Broken);
        }


        /// <summary>
        /// Uses the ref stored by Set, so Set must run first.
        /// </summary>
        public void OnRepair()
        {
            new RepairBuildingCmd(_soRef).Execute();
        }


        /// <summary>
        /// Opens the building shop on this building's slot and passes this building's ref as
        /// CurrentRobotRef in the shop state.
        /// </summary>
        public void OnImprove()
        {
            using (UserReadGuard user = AppModel.ReadUser())
            {
                SceneObject sceneObject = _soRef.Get(user);
                int slotId = sceneObject.GraphicsInfo.SlotId;
                AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State() { SlotId = slotId, CurrentRobotRef = _soRef });
            }
        }

        /// <summary>
        /// Searches the defensive buildings shop tab for the robot type with the highest level 1
        /// DefenceBonusPoints. It returns -1 when the tab is missing or empty.
        /// </summary>
        private int GetTypeIdOfLastDefBuilding(UserReadGuard user)
        {
            List<SceneObjectType> defTypes;
            SceneObjectType currentRobot = null;
            if (user.Buying.ShopTabs.TryGetValue((int)BuildingShopContext.Tabs.DefensiveBuildings, out defTypes))
            {
                if (defTypes.Count==0)
                {
                    return -1;
                }
                int i = 0;
                
                // This loop stops at the first robot. If no robot is found, currentRobot is left
                // as the tab's last entry.
                for (; i < defTypes.Count; i++)
                {
                    currentRobot = defTypes[i];
                    if (IsRobot(currentRobot))
                    {
                        break;
                    }
                }
                // Skips the robot already held, so the second loop only compares the entries after
                // it.
                i++;
                for (; i < defTypes.Count; i++)
                {
                    SceneObjectType type = defTypes[i];
                    if (!IsRobot(type))
                    {
                        continue;
                    }
                    // The comparison is strict, so ties keep the earlier entry: bonuses 10, 25, 25
                    // select the first type with 25.
                    if (currentRobot.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints < type.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints)
                    {
                        currentRobot = type;
                    }
                }
            }
            return currentRobot != null ? currentRobot.Id : -1;
        }

        private static bool IsRobot(SceneObjectType type)
        {
            return type.BuildingInfo.DefensiveKind.HasValue && type.BuildingInfo.DefensiveKind.Value == DefensiveKind.Robot;
        }
    }

    public class RequiredObjectsContext : SimpleContext
    {
        public readonly ContextList<RelatedObjItemContext> RequiredObjectsList = new ContextList<RelatedObjItemContext>();
        public readonly StringProperty RequiredObjectsTitle = new StringProperty();


        /// <summary>
        /// Copies the required objects and title once; the optional slotId is passed straight to
        /// the helper that builds the list.
        /// </summary>
        public void Set(UserReadGuard user, SceneObject so, int? slotId = null)
        {
            RequiredObjectsList.Set(user, BuildingInfoHelper.GetRequiredObjList(so, slotId));
            RequiredObjectsTitle.SetLocalizedValue(BuildingInfoHelper.GetRequiredObjectsTitle(so));
        }
    }

    public class ResourcePerfomanceContext : RefreshableContext
    {
        private UserRef<SceneObject> _sceneObjectRef;
        private int _storageValue;
        /// <summary>
        /// When null, the context follows the building's live level and listens for normalization;
        /// when set, it shows that fixed level.
        /// </summary>
        private int? _level;

        public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();
        public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();
        public readonly IntProperty BonusTypeId = new IntProperty();
        public readonly ResourcesContext ResStorageLimit = new ResourcesContext();
        public readonly ResourcesContext CurrResAmount = new ResourcesContext();
        public readonly DoubleProperty StoragePercent = new DoubleProperty();
        public readonly StringProperty LeftTimeToFillStorage = new StringProperty();
        public readonly BoolProperty IsStorageFull = new BoolProperty();
        public readonly StringProperty ProducedResources = new StringProperty();
        public readonly IntProperty ResourceId = new IntProperty();


        /// <summary>
        /// Stores the ref and level, then marks the context dirty instead of reading the model
        /// here.
        /// </summary>
        public void Set(UserRef<SceneObject> sceneObjectRef, int? level = null)
        {
            _sceneObjectRef = sceneObjectRef;
            _level = level;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Only the live view subscribes, because a fixed preview level does not change when
            // the model is normalized.
            if (_level == null)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void OnDisabled()
        {
            Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// Updates only the storage values. It turns off its own subscription once the building has
        /// no local storage or storage limit.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SceneObject sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
            {
                return;
            }
            var bLInfo = BuildingInfoHelper.GetBuildingLevelInfo(sceneObject);
            if (bLInfo == null || sceneObject.BuildingInfo.LocalStorage == null || bLInfo.LocalStorageLimit == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }
            RefreshProperties(sceneObject, bLInfo);
        }

        protected override void Refresh(UserReadGuard user)
        {
            SceneObject sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
            {
                return;
            }

            int lvlToGet = _level == null ? sceneObject.Level : _level.Value;
            // With a fixed level, the next level is that level plus one, or -1 at the cap: level 3
            // with MaxLevel 3 gives -1, so NextLevelStorageLimit is not set.
            int lvlToGetNext = _level == null ? sceneObject.NextLevel : _level.Value + 1 <= sceneObject.MaxLevel ? _level.Value + 1 : -1;

            BuildingLevelInfo bLInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(lvlToGet);
            if (bLInfo == null || sceneObject.BuildingInfo.LocalStorage == null || bLInfo.LocalStorageLimit == null)
            {
                return;
            }
            RefreshProperties(sceneObject, bLInfo);

            ResourceId.Set((int)user.Resources.GetResourceTypeId(bLInfo.LocalStorageLimit));
            BonusTypeId.Set((int)BuildingInfoHelper.GetBuildingBonusType(sceneObject));


            CurrLevelStorageLimit.Set(bLInfo.LocalStorageLimit);

            if (lvlToGetNext < 0)
            {
                return;
            }

            BuildingLevelInfo bLInfoNext = sceneObject.Type.BuildingInfo.GetLevelInfo(lvlToGetNext);

            if (bLInfoNext == null)
            {
                return;
            }

            NextLevelStorageLimit.Set(bLInfoNext.LocalStorageLimit);

        }

        private void RefreshProperties(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            if (sceneObject == null)
            {
                return;
            }
            ResStorageLimit.Set(buildingLevelInfo.LocalStorageLimit);
            CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);
            ProducedResources.Set(BuildingInfoHelper.GetProducedResourcesString(sceneObject, buildingLevelInfo));
            var timeSpan = sceneObject.GetLocalStorageFullTime();
            LeftTimeToFillStorage.Set(BuildingInfoHelper.GetStorageFillingLeftTimeString(timeSpan));
            IsStorageFull.Set(timeSpan == TimeSpan.Zero);
            // The ratio of the storage amount to the limit, as each one's GetAny value.
            StoragePercent.Set(sceneObject.BuildingInfo.LocalStorage.GetAny() / buildingLevelInfo.LocalStorageLimit.GetAny());
            // Cut down to an int so that OnCollectResources can test for an empty storage.
            _storageValue = (int)sceneObject.BuildingInfo.LocalStorage.GetAny();
        }

        /// <summary>
        /// Does nothing while the last refreshed amount is below one unit. Otherwise it asks the
        /// sector, under an edit guard, to handle a click on the building.
        /// </summary>
        public void OnCollectResources()
        {
            if (_storageValue == 0)
            {
                return;
            }
            using (UserEditGuard user = AppModel.EditUser())
            {
                user.Sector.TryClickResourceBuilding(_sceneObjectRef.Get(user));
            }
        }
    }

    public class StatueAchievementProgressContext : RefreshableContext
    {
        public readonly StringProperty ProgressText = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty ProgressTimeLeft = new FloatProperty();
        public readonly BoolProperty ProgressVisibility = new BoolProperty();


        private UserRef<QuestState> _achievementRef;


        public void Set(UserReadGuard user, QuestState questState)
        {
            _achievementRef = new UserRef<QuestState>(user, questState);
            ProgressTimeLeft.Set(0);
        }


        /// <summary>
        /// Clears the quest ref so that Refresh returns at once and leaves this full state in
        /// place, for example 12 giving "12/12" at full progress.
        /// </summary>
        public void SetFullProgress(double value)
        {
            _achievementRef.Reset();
            ProgressValue.Set(1);
            ProgressText.Set(string.Format("{0}/{1}", value, value));
            ProgressVisibility.Set(true);
        }


        /// <summary>
        /// Subscribes to changes of this quest only; with no completions there is nothing to track.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            QuestState qState = _achievementRef.Get(user);
            if (qState == null || qState.Completions == null)
            {
                return;
            }
            Subscriber.Enable(user.Quests.QuestStateChanged, qState);
        }


        protected override void Refresh(UserReadGuard user)
        {
            if (_achievementRef.IsNull)
            {
                return;
            }

            QuestState qState = _achievementRef.Get(user);
            bool isCompleted = qState.StateId == QuestStateId.Completed;
            ProgressVisibility.Set(!isCompleted);
            if (isCompleted)
            {
                return;
            }

            UpdateProgress(user);
        }


        /// <summary>
        /// Reads only the first completion's stats condition. The stat value is capped at the
        /// requirement, so a stat of 15 against 10 shows "10/10" and 7 shows "7/10".
        /// </summary>
        private void UpdateProgress(UserReadGuard user)
        {
            QuestState qState = _achievementRef.Get(user);
            if (qState.Completions == null || qState.Completions[0].ByStats == null)
            {
                return;
            }

            QuestCompletionByStats byStats = qState.Completions[0].ByStats;
            var val = (int)user.Stats.GetValue(byStats.StatsTypeId);
            val = val <= byStats.ValueRequired ? val : (int)byStats.ValueRequired;
            ProgressValue.Set((float)(val / byStats.ValueRequired));
            ProgressText.Set(string.Format("{0}/{1}", val, byStats.ValueRequired));
        }
    }
}
