/*
 * Checks, before a reward is granted, whether the player's storage can hold it, and if not shows a
 * capacity alert popup that may point to a storage building. CheckResourcesLosses reads the user
 * under a read guard. For each of money, uranium and titanite with a positive reward, it calls
 * CalculateLosses, which computes the overflow and, when space is short, asks
 * CheckResourceStoreBuildings for a building to suggest. The popup opens only after the guard is
 * disposed. The callback runs either at once or when the player picks the popup's positive choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public static class ResourcesCapacityHelper
    {
        /// <summary>
        /// Returns the storage building of type sotId to suggest, or null. With none built it
        /// returns the buying object for the type. When every built one is at MaxLevel and their
        /// number equals the type's saleable limit, it returns null. When all are maxed but the
        /// limit is not reached, it returns the buying object again.
        /// </summary>
        public static SceneObject CheckResourceStoreBuildings(UserReadGuard user, int sotId)
        {
            List<SceneObject> buildingsByType = user.Sector.GetBuildingsByType(sotId).ToList();
            SceneObject warehouse = null;

            if (buildingsByType.Count == 0)
            {
                warehouse = user.Buying.GetBuyingObject(StaticData.GetObjectType(sotId));
            }
            else
            {
                int countResourceBuildingMaxLevel = buildingsByType.Count(b => b.Level == b.MaxLevel);

                if (countResourceBuildingMaxLevel != buildingsByType[0].Type.SaleableInfo.Limit)
                {
                    if (buildingsByType.Count - countResourceBuildingMaxLevel == 0)
                    {
                        warehouse = user.Buying.GetBuyingObject(StaticData.GetObjectType(sotId));
                    }
                    else
                    {
                        int maxNeedLevel = 0;

                        // Picks the highest-level building not yet at its last level. The strict
                        // comparison keeps the first among equal levels, and because maxNeedLevel
                        // starts at 0, a level-0 building is never chosen. Example: unfinished
                        // buildings at levels 2, 4 and 4 give the first level-4 one.
                        foreach (SceneObject resourceBuilding in buildingsByType.Where(b => b.Level != b.Type.BuildingInfo.LevelInfos.Length))
                        {
                            if(resourceBuilding.Level > maxNeedLevel)
                            {
                                warehouse = resourceBuilding;
                                maxNeedLevel = resourceBuilding.Level;
                            }
                        }
                    }
                }
            }

            return warehouse;
        }

        /// <summary>
        /// Runs callbackCommand when the reward fits in storage. Otherwise it opens the capacity
        /// alert with the amounts that would be lost, and showOkButton decides whether the OK
        /// button is shown. Only money, uranium and titanite are checked.
        /// </summary>
        public static void CheckResourcesLosses(Resources rewardResources, Action callbackCommand, bool showOkButton = true)
        {
            if (rewardResources == null)
            {
                // With no reward nothing can overflow, so the callback runs at once.
                callbackCommand.DynamicInvoke();

                return;
            }

            int? targetSlot = null;
            bool isMoneyCapacityEnough = true;
            bool isTitaniteCapacityEnough = true;
            bool isUraniumCapacityEnough = true;
            bool resourcesCapacityEnough = true;
            // Kept as a UserRef rather than the SceneObject so the cancel handler can still pass
            // it to the building form after the read guard is closed.
            var building = default(UserRef<SceneObject>);
            SceneObjectType sot = null;

            SceneObject warehouse = null;

            Resources resources = new Resources();

            using (UserReadGuard user = AppModel.ReadUser())
            {
                if (rewardResources.Money > 0)
                {
                    warehouse = CalculateLosses(user, out resources.Money, user.Resources.ResourcesLimit.Money, user.Resources.Raw.Money, rewardResources.Money, out isMoneyCapacityEnough);

                    if (warehouse != null)
                    {
                        building = UserRef.Make(user, warehouse);
                    }
                }

                // Each check overwrites warehouse, so it ends as the result of the last resource
                // checked, even when that result is null. building keeps the last non-null one.
                if (rewardResources.Uranium > 0)
                {
                    warehouse = CalculateLosses(user, out resources.Uranium, user.Resources.ResourcesLimit.Uranium, user.Resources.Raw.Uranium, rewardResources.Uranium, out isUraniumCapacityEnough);

                    if (warehouse != null)
                    {
                        building = UserRef.Make(user, warehouse);
                    }
                }

                if (rewardResources.Titanite > 0)
                {
                    warehouse = CalculateLosses(user, out resources.Titanite, user.Resources.ResourcesLimit.Titanite, user.Resources.Raw.Titanite, rewardResources.Titanite, out isTitaniteCapacityEnough);

                    if (warehouse != null)
                    {
                        building = UserRef.Make(user, warehouse);
                    }
                }

                // One resource short of space is enough to treat the whole reward as not fitting.
                // The slot and type are read here, while the guard is still open, because the
                // level-0 branch below needs them.
                if (!isMoneyCapacityEnough || !isTitaniteCapacityEnough || !isUraniumCapacityEnough)
                {
                    resourcesCapacityEnough = false;

                    if (warehouse != null)
                    {
                        targetSlot = user.Sector.GetTargetSlot(building.Get(user).TypeId);
                        sot = building.Get(user).Type;
                    }
                }
            }

            if (resourcesCapacityEnough)
            {
                callbackCommand.DynamicInvoke();
            }
            else
            {
                // With no building to suggest, the popup has no cancel choice and a negative
                // choice does nothing.
                if (warehouse == null)
                {
                    AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, new CapacityAlertPopupContext.State
                    {
                        ShowCancel = false,
                        ShowOk = showOkButton,
                        ResourcesWillLost = resources,
                        SetChoice = value =>
                        {
                            if (value)
                            {
                                callbackCommand.DynamicInvoke();
                            }
                        }
                    });
                }
                else if (warehouse.Level == 0)
                {
                    AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, new CapacityAlertPopupContext.State
                    {
                        ShowCancel = true,
                        ShowOk = showOkButton,
                        ResourcesWillLost = resources,
                        SetChoice = value =>
                        {
                            if (value)
                            {
                                callbackCommand.DynamicInvoke();
                            }
                            else
                            {
                                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(sot, targetSlot));
                            }
                        }
                    });
                }
                else
                {
                    AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, new CapacityAlertPopupContext.State
                    {
                        ShowCancel = true,
                        ShowOk = showOkButton,
                        ResourcesWillLost = resources,
                        SetChoice = value =>
                        {
                            if (value)
                            {
                                callbackCommand.DynamicInvoke();
                            }
                            else
                            {
                                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(building));
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// losses is never negative. Over the limit it is the overflow: limit 1000,
        /// raw 900, reward 300 gives 200. When the reward fits it is 0.
        /// </summary>
        private static SceneObject CalculateLosses(UserReadGuard user, out double losses, double limit, double rawValue, double rewardValue, out bool resourceCapacityEnough)
        {
            SceneObject warehouse = null;

            losses = Math.Max(0, rawValue + rewardValue - limit);

            if (losses < 0)
            {
                losses = Math.Abs(losses);
            }

            // The reward fits when free space covers it: limit 1000, raw 900 and reward 100 fits
            // exactly, and losses is 0.
            resourceCapacityEnough = limit - rawValue >= rewardValue;

            if (!resourceCapacityEnough)
            {
                const int resourceStore = 109;
                // A storage building is looked up only when space is short, by the fixed type id
                // above; otherwise null is returned.
                warehouse = CheckResourceStoreBuildings(user, resourceStore);
            }

            return warehouse;
        }
    }

}
