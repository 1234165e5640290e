/*
 * Adds a storage fill bar to the sector building clicker panel. UpdateDetails turns on normalized
 * refreshes only for the titanium and uranium resource clickers. Each normalized refresh then
 * updates ClickerLoadProgress while the resource is visible, and switches the refreshes off once
 * the resource is hidden and the building is not in progress. RefreshProperties also updates the
 * bar, and disabling the context stops the normalized subscription.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings {
    public class ExtendedSectorBuildingClickerContext : SectorBuildingClickerContext {
        /// <summary>
        /// Fill ratio of the building's local storage against its level's storage limit.
        /// </summary>
        public readonly FloatProperty ClickerLoadProgress = new FloatProperty();

        /// <summary>
        /// Only the titanium and uranium resource clickers need normalized updates for the storage bar.
        /// </summary>
        private bool NeedSubscribeNormalized(SceneObject so) {
            var type = GetClickerIconIndex(so);

            if (type == ClickerType.None) {
                return false;
            }

            return type == ClickerType.ResourceTitanimum || type == ClickerType.ResourceUranium;
        }

        protected override void OnDisabled() {
            Subscriber.DisableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user) {
            base.RefreshOnNormalized(user);

            var sceneObject = _building.Get(user);
            if (sceneObject == null) return;
            
            var isResourceVisible = GetResourceBuildingsVisible(user, sceneObject);
            // Normalized refreshes keep running while the building is in progress even if the
            // resource is hidden, but the bar is updated only while the resource is visible.
            if (!isResourceVisible && !sceneObject.InProgress) {
                Subscriber.DisableOnNormalized();  
                return;
            }

            if (isResourceVisible) {
                RefreshStorageProgress(sceneObject);
            }
        }

        protected override void UpdateDetails(UserReadGuard user, SceneObject so) {
            base.UpdateDetails(user, so);

            if (NeedSubscribeNormalized(so)) {
                Subscriber.EnableOnNormalized(user);
            }
        }
        
        protected virtual void RefreshStorageProgress(SceneObject so) {
            var levelInfo = BuildingInfoHelper.GetBuildingLevelInfo(so);
            // The bar is left unchanged when the level info, the local storage or the level's
            // limit is missing.
            if (levelInfo == null || so.BuildingInfo.LocalStorage == null || levelInfo.LocalStorageLimit == null) return;

            ClickerLoadProgress.Set((float) (so.BuildingInfo.LocalStorage.GetAny() / levelInfo.LocalStorageLimit.GetAny()));
        }

        protected override void RefreshProperties(SceneObject so) {
            base.RefreshProperties(so);
            
            RefreshStorageProgress(so);
        }
    }
}
