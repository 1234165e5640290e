/*
 * Collects costs beyond the regular resources: a construction-block price and counts for three
 * black-market pack types. It is built from level info or from a single pack, and
 * CheckAdditionalResources tells whether any of these is needed.
 */
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class AdditionalResources
    {
        public int ConstructionBlocks;
        public int UpgradeBuilding;
        public int UpgradeTechnology1;
        public int UpgradeTechnology2;

        public AdditionalResources(int constructionBlocks = 0, int upgradeBuilding = 0, int upgradeTechnology1 = 0, int upgradeTechnology2 = 0)
        {
            ConstructionBlocks = constructionBlocks;
            UpgradeBuilding = upgradeBuilding;
            UpgradeTechnology1 = upgradeTechnology1;
            UpgradeTechnology2 = upgradeTechnology2;
        }

        /// <summary>
        /// Null level info gives all zeros. Only required objects of type BlackMarketPackItem are
        /// counted, each with its TypeId cast to a pack type.
        /// </summary>
        public static AdditionalResources GetAdditionalResources(SaleableLevelInfo levelInfo)
        {
            var additionalResources = new AdditionalResources();

            if (levelInfo == null)
                return additionalResources;

            additionalResources.ConstructionBlocks = levelInfo.ConstructionBlockPrice;

            if (levelInfo.RequiredObjects != null)
            {
                var resTypes = levelInfo.RequiredObjects.Where(o => o.RequiredType == RequiredType.BlackMarketPackItem);
                foreach (var requiredObject in resTypes)
                    additionalResources.SetAdditionalResourcesPacks((BlackMarketPackType) requiredObject.TypeId, requiredObject.Count);
            }

            return additionalResources;
        }

        public static AdditionalResources GetAdditionalResources(BlackMarketPackType type, int count)
        {
            var additionalResources = new AdditionalResources();
            additionalResources.SetAdditionalResourcesPacks(type, count);
            return additionalResources;
        }

        /// <summary>
        /// Pack types other than these three change nothing. For a listed type the count replaces
        /// any earlier value.
        /// </summary>
        public void SetAdditionalResourcesPacks(BlackMarketPackType type, int count)
        {
            switch (type)
            {
                case BlackMarketPackType.UpgradeBuilding:
                    UpgradeBuilding = count;
                    break;
                case BlackMarketPackType.UpgradeTechnology1:
                    UpgradeTechnology1 = count;
                    break;
                case BlackMarketPackType.UpgradeTechnology2:
                    UpgradeTechnology2 = count;
                    break;
            }
        }

        /// <summary>
        /// Zero and negative values count as not needed. Example: ConstructionBlocks 0 and
        /// UpgradeBuilding 2 give true, and all zeros give false.
        /// </summary>
        public bool CheckAdditionalResources()
        {
            return ConstructionBlocks > 0
                || UpgradeBuilding > 0
                || UpgradeTechnology1 > 0
                || UpgradeTechnology2 > 0;
        }
    }
}
