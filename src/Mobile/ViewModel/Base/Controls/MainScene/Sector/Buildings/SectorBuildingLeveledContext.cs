/*
 * Adds a level label, a lock and unlock indicator, and an upgrade-available flag to the slot
 * context. Its building subscriptions also cover workers, purchase status, level changes and
 * construction events, so these values refresh when any of those change. UpdateDetails works out
 * the flags on each refresh, and ResetDetails clears the label and the upgrade flag for an empty
 * slot. GetBuildingChanged also pushes the level label.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingLeveledContext : SectorBuildingInfoContext
    {
        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty ShowLock = new BoolProperty();
        public readonly BoolProperty ShowUnlock = new BoolProperty();
        public readonly BoolProperty UpgradeAvailable = new BoolProperty();

        protected override void SubscribeBuilding(UserReadGuard user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);
            Subscriber.Enable(user.Workers.OnChanged);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionFinished);
        }

        protected override void UpdateDetails(UserReadGuard user, SceneObject so)
        {
            // workersSpace is true only when every worker is free, for example 3 of 3; a Status of
            // ObjectsOfSameGroupInProgress counts as upgradable only while at least one worker is
            // busy.
            bool workersSpace = (user.Workers.AvailableWorkersCount == user.Workers.MaxCount);
            bool upgradeBy = (
                so.Buyable.Status             == BuyableStatus.CanBeBought ||
                so.Buyable.StatusForInstantBuying == BuyableStatus.CanBeBought ||
                (!workersSpace && (so.Buyable.Status == BuyableStatus.ObjectsOfSameGroupInProgress)) ||
                CanBuyByResources(so)
                );

            // ShowLock still holds the previous refresh's value here, so a building that was
            // locked and now is not raises ShowUnlock; that is why ShowLock is written only
            // afterwards. ShowUnlock stays set until the building form is opened.
            bool isUILocked = BuildingInfoHelper.IsBuildingUILocked(so);
            if (!isUILocked && ShowLock.Value)
            {
                ShowUnlock.Set(true);
            }
            // An upgrade is never offered while the building itself is in progress.
            UpgradeAvailable.Set(upgradeBy && !so.InProgress);
            ShowLock.Set(isUILocked);
        }

        protected override void ResetDetails()
        {
            Level.Set(null);
            UpgradeAvailable.Set(false);
        }

        /// <summary>
        /// The non-short-circuit | makes TryChangeLevel run even when the base already reports a
        /// change, so the label is always refreshed, and a level change alone also republishes
        /// Building.
        /// </summary>
        protected override bool GetBuildingChanged(SceneObject so)
        {
            return base.GetBuildingChanged(so) | TryChangeLevel(so);
        }

        protected override void OpenBuildingInfo()
        {
            base.OpenBuildingInfo();
            ShowUnlock.Set(false);
        }

        /// <summary>
        /// Returns the bool from Level.Set, which is used as whether the label changed.
        /// </summary>
        private bool TryChangeLevel(SceneObject so)
        {
            bool isChanged;
            // && binds tighter than ||, so level 0 hides the label for any type. Otherwise it is
            // hidden only for the single-level consulate, hospital and skill point center.
            if (so.Type.SaleableInfo.LevelsCount == 1 && (so.TypeId == BuildingTypeId.BuildingIdConsulate || so.TypeId == BuildingTypeId.BuildingIdHospital || so.TypeId == BuildingTypeId.BuildingIdSkillPointCenter) || so.Level == 0)
            {
                isChanged = Level.Set(null);
            }
            else
            {
                isChanged = Level.Set(so.Level);
            }
            return isChanged;
        }

        /// <summary>
        /// True only when construction items are the sole positive shortfall: ConstructionItems 3
        /// with everything else 0 gives true, while adding Money 100 gives false; null gives false.
        /// </summary>
        private static bool MissingOnlyConstructionItems(Resources res)
        {
            if (res == null) return false;
            return res.ConstructionItems > 0 && res.GoldMoney <= 0 && res.Money <= 0 &&
                res.Uranium <= 0 && res.Titanite <= 0 && res.Biochips <= 0 && res.BlackCrystals <= 0;
        }

        /// <summary>
        /// Counts the building as upgradable when either the normal or the instant purchase lacks
        /// nothing but construction items.
        /// </summary>
        private static bool CanBuyByResources(SceneObject so)
        {
            return (
                (so.Buyable.Status == BuyableStatus.NotEnoughResources && MissingOnlyConstructionItems(so.Buyable.MissingResources)) ||
                (so.Buyable.StatusForInstantBuying == BuyableStatus.NotEnoughResources && MissingOnlyConstructionItems(so.Buyable.MissingResourceForInstantBuying))
                );
        }
    }
}
