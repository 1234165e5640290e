/*
 * Each frame, moves this object to the position of the active main-scene view, so sounds follow
 * what the player is looking at. The sector's drag camera is followed when the scene context
 * reports the sector as active, and the map's transform otherwise.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Sound
{
    public class SoundCameraFollower : MonoBehaviour
    {
        protected static Transform SectorTransform
        {
            get
            {
                // Null when the sector module is not loaded.
                return MainScene.MainSceneView.Modules.Sector != null ? MainScene.MainSceneView.Modules.Sector.DragCamera.GetCamera().transform : null;
            }
        }

        protected static Transform MapTransform
        {
            get
            {
                return MainScene.MainSceneView.Modules.Map != null ? MainScene.MainSceneView.Modules.Map.GetTransform() : null;
            }
        }

        protected virtual void Update()
        {
            var worldCamera = GetCurrentCamera();

            // Transform's bool conversion is false for null, so when no context or module is
            // available the position is simply left unchanged.
            if (worldCamera)
            {
                transform.position = worldCamera.position;
            }
        }

        protected Transform GetCurrentCamera()
        {
            MainSceneContext context = AppViewModel<MainSceneManager>.Impl.TryGetContext();
            // Returns null if the main scene context does not exist yet.
            return context != null ? context.SectorActive.Value ? SectorTransform : MapTransform : null;
        }
    }
}
