/*
 * Resource clicker for military processing buildings. GetClickerIconIndex turns the metallurgical
 * complex and the uranium preparation factory into titanium and uranium clicker types.
 * GetCollectBuildingTypeId turns the clicker type into the matching mine type. Collecting,
 * visibility and storage progress then work across every sector building of that mine type rather
 * than only the clicked one. Each subscribed building is also passed to an embedded free-boost
 * clicker.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector.Buildings
{
    internal class MilitarySectorBuildingClickerContext : ExtendedSectorBuildingClickerContext
    {
        public readonly MilitaryBuildingFreeBoostClickerContext FreeBoostClicker = new MilitaryBuildingFreeBoostClickerContext();

        public MilitarySectorBuildingClickerContext()
        {}

        protected override void SubscribeBuilding(UserReadGuard user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);
            FreeBoostClicker.Set(new UserRef<SceneObject>(user, so));
        }

        /// <summary>
        /// Opens an edit guard because clicking changes the mines; it clicks each matching building
        /// and adds up what the successful clicks return.
        /// </summary>
        protected override void CollectClickerResourcesImpl()
        {
            using (var user = AppModel.EditUser())
            {
                var buildingTypeId = GetCollectBuildingTypeId();

                var buildings = user.Sector.Buildings.Where(o => o.TypeId == buildingTypeId);
                var canAnyCollect = false;
                var hasResourcesToCollect = false;
                var totalCollectResource = new Resources();
                foreach (var building in buildings)
                {
                    Resources resourcesCollected;
                    var isSuccess = user.Sector.TryClickResourceBuilding(building, out resourcesCollected);

                    if (!canAnyCollect)
                    {
                        if (isSuccess)
                        {
                            canAnyCollect = true;
                        }
                    }

                    if (!hasResourcesToCollect)
                    {
                        // Becomes true once any successful click returns a non-zero amount, and
                        // stays true for the rest of the loop.
                        hasResourcesToCollect = isSuccess && resourcesCollected != null && resourcesCollected.GetAny() != 0;
                    }

                    if (isSuccess && resourcesCollected != null)
                    {
                        totalCollectResource.Add(resourcesCollected);
                    }
                }

                // Cleared first so that a later true is a change from false even when the previous
                // collect left it true.
                ClickerAnimationTrigger.Set(false);

                if (hasResourcesToCollect)
                {
                    // For example, if the summed resources give 42.6 through GetAny, the cast
                    // drops the fraction and the text reads "+42".
                    ClickerTextValue.Set(string.Format("+{0}", ((int)totalCollectResource.GetAny())));
                    ClickerVisibility.Set(false);
                    ClickerAnimationTrigger.Set(true);
                }
                else if (canAnyCollect)
                {
                    ClickerTextValue.SetLocalizedValue("forms-sectorResBuildingClicker-storageIsFull");
                    ClickerAnimationTrigger.Set(true);
                }
            }
        }

        protected override ClickerType GetClickerIconIndex(SceneObject so)
        {
            if (!so.IsBuilding)
            {
                return ClickerType.None;
            }
            switch (so.TypeId)
            {
                case BuildingTypeId.BuildingIdMetallurgicalComplex:
                    return ClickerType.ResourceTitanimum;
                    
                case BuildingTypeId.BuildingIdUraniumPreparationFactory:
                    return ClickerType.ResourceUranium;

                default:
                    return base.GetClickerIconIndex(so);
            }
        }

        /// <summary>
        /// Any other clicker type gives 0, which the callers then use as the type id filter.
        /// </summary>
        private int GetCollectBuildingTypeId()
        {
            switch (BuildingClickerType)
            {
                case ClickerType.ResourceTitanimum:
                    return BuildingTypeId.BuildingIdTitaniumShaft;
                case ClickerType.ResourceUranium:
                    return BuildingTypeId.BuildingIdUraniumMine;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// True as soon as one matching building can be clicked; false when none match or none can
        /// be clicked.
        /// </summary>
        protected override bool GetResourceBuildingsVisible(UserReadGuard user, SceneObject so)
        {
            var buildingTypeId = GetCollectBuildingTypeId();

            var buildings = user.Sector.Buildings.Where(o => o.TypeId == buildingTypeId);
            foreach (var building in buildings)
            {
                if (user.Sector.CanClickResourceBuilding(building))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Progress is the summed stored amount over the summed limits; for example, 30 of 100 and
        /// 10 of 50 give 40 / 150, about 0.27.
        /// </summary>
        protected override void RefreshStorageProgress(SceneObject so)
        {
            var buildingTypeId = GetCollectBuildingTypeId();
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                double value = 0;
                double max = 0;
                var buildings = user.Sector.Buildings.Where(o => o.TypeId == buildingTypeId);
                foreach (var building in buildings)
                {
                    var info = BuildingInfoHelper.GetBuildingLevelInfo(building);
                    // Buildings with no level info, no local storage or no storage limit add to
                    // neither sum.
                    if (info == null || building.BuildingInfo.LocalStorage == null || info.LocalStorageLimit == null)
                    {
                        continue;
                    }

                    value += building.BuildingInfo.LocalStorage.GetAny();
                    max += info.LocalStorageLimit.GetAny();
                }

                ClickerLoadProgress.Set((float)(value / max));
            }
        }
    }
}
