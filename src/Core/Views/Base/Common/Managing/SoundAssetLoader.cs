/*
 * Loads a sound prefab from an asset bundle and hands its SoundAsset component to a PlaySound,
 * without instantiating the prefab. The overrides ignore their object-name and callback arguments,
 * and always use BundleObjectName and the OnObjectLoaded handler.
 */
using Assets.Core.Views.Base.Sound;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class SoundAssetLoader : LoaderBase
    {
        public PlaySound PlaySound;

        public override bool IsNeedInstantiate
        {
            get
            {
                return false; // We don't need to Instantiate sound's asset.
            }
        }


        protected override void UnsubscribeLoadingGameObject(string objName, System.Action<GameObject> onLoaded)
        {
            // Matches the subscription made in GetOrWaitGameObject, which registers OnObjectLoaded
            // rather than the passed callback.
            AppView.Bundles.UnsubscribeLoadingGameObject(objName, OnObjectLoaded, null);
        }

        protected override bool CanGetBundleForGameObject(string objName)
        {
            return AppView.Bundles.CanGetBundleForGameObject(BundleObjectName);
        }

        protected override GameObject GetOrWaitGameObject(string objName, 
                                                          bool rise = false, 
                                                          System.Action<GameObject> onLoaded = null)
        {
            // The rise argument is ignored in favour of the RiseLoadPriority setting.
            return AppView.Bundles.GetOrWaitGameObject(BundleObjectName, RiseLoadPriority, OnObjectLoaded, null);
        }

        protected override void Load()
        {
            // Only the bundle route is tried.
            TryLoadBundle();
        }

        protected override void ProcessLoaded(GameObject go)
        {
            if (PlaySound == null)
            {
                return;
            }
            // A prefab without a SoundAsset leaves PlaySound.SoundAsset set to null.
            SoundAsset soundAsset = go.GetComponent<SoundAsset>();
            PlaySound.SoundAsset = soundAsset;
        }
    }
}
