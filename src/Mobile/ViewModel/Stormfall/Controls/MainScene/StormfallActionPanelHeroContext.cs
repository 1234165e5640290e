/*
 * Drives the hero tab of the action panel, which covers the powdering and upgrading inventory
 * items. Initialize reads the inventory feature flag, and Subscribe adds inventory change events
 * to the base subscriptions. GetNearest picks whichever of the two in-progress items has less time
 * left. GetBage shows how many of the two are in progress, as "n/2".
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;
using Assets.Mobile.ViewModel.Stormfall.Controls.ActionPanel;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Stormfall.Controls.MainScene
{
    public class StormfallActionPanelHeroContext : BaseActionPanelTabContext
    {
        /// <summary>
        /// Fixed denominator of the badge: one powdering item and one upgrading item.
        /// </summary>
        private const int BageHeroItemsCount = 2;

        public readonly BoolProperty HeroInventoryEnabled = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            HeroInventoryEnabled.Set(Assets.Core.Model.AppModel.Settings.Features.Inventory.Enabled);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
        }

        [CanBeNull]
        protected override ProgressInfo GetNearest(UserReadGuard user)
        {
            var upgradingObject = user.Inventory.GetUpgradingInventoryItem();
            var powderingObject = user.Inventory.GetPowderingInventoryItem();

            // The array holds null for an absent item, and only infos that pass IsObjectInProgress
            // are ordered.
            var inventoryConstructionInfos = new ConstructionObjInfo[] {powderingObject == null ? null : powderingObject.ConstructionInfo, upgradingObject == null ? null : upgradingObject.ConstructionInfo};
            // For example, powdering with 120 seconds left and upgrading with 30 gives the
            // upgrading info; with neither in progress the result is null and is wrapped as is.
            var constructionInfo = inventoryConstructionInfos.Where(info => IsObjectInProgress(info)).OrderBy(info => info.LeftTime).FirstOrDefault();

            return new ConstructionProgressInfo(constructionInfo);
        }

        protected override string GetBage(UserReadGuard user)
        {
            var finishedCnt = 0;

            var heroItem = user.Inventory.GetPowderingInventoryItem();
            // The counter counts items whose construction is in progress; only powdering running
            // gives "1/2".
            if (heroItem != null && heroItem.ConstructionInfo != null && heroItem.ConstructionInfo.IsInProgress)
            {
                finishedCnt++;
            }

            heroItem = user.Inventory.GetUpgradingInventoryItem();
            if (heroItem != null && heroItem.ConstructionInfo != null && heroItem.ConstructionInfo.IsInProgress)
            {
                finishedCnt++;
            }

            return string.Format("{0}/{1}", finishedCnt, BageHeroItemsCount);
        }
    }
}
