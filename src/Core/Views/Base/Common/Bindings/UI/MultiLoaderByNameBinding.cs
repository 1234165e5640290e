/*
 * Loads an object on demand through a ModuleLoader, using the string that the base
 * MultiValueBinding picks from its Values list. If the name is available as a bundle object or
 * texture, the remote-bundle source is used. Otherwise, when allowed, the name is loaded as a
 * local resource under ResourcesPath. When neither applies, the load is skipped, with an error
 * logged unless the context is updating.
 */
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.UI
{
    public class MultiLoaderByNameBinding : MultiValueBinding<string>
    {
        public ModuleLoader ModuleLoader;
        public bool AllowLoadLocalResources;
        public bool AllowLoadObject = true;
        public bool AllowLoad2dtexture;
        public bool LogLoadingErrors = true;
        public bool DestroyInstanceOnUnload;
        public string ResourcesPath;

        private GameObject _last;

        private int GetValueIndex(string value)
        {
            for (var i = 0; i < Values.Count; i++)
            {
                if (value != Values[i])
                {
                    continue;
                }

                return i;
            }

            return -1;
        }

        protected override void OnAwake()
        {
            // Without an assigned loader, one on the same object is used. The LoadType warning
            // follows because SetNewValue relies on LoadOnDemand.
            if (ModuleLoader == null)
            {
                ModuleLoader = GetComponent<ModuleLoader>();
            }

            if (ModuleLoader != null && ModuleLoader.LoadType != LoaderBase.LoadTypes.OnDemand)
            {
                Debug.LogWarning("ModuleLoaderBinding can't use current ModuleLoader! LoadType must be OnDemand!");
            }
        }

        protected override void SetNewValue(string newValue)
        {
            // The second check uses Unity's overloaded bool to catch a loader that has been
            // destroyed but is not null.
            if (ModuleLoader == null || !ModuleLoader || string.IsNullOrEmpty(newValue))
            {
                return;
            }

            // && binds tighter than ||, so each Allow flag only guards its own bundle lookup.
            var usesBundles = AllowLoadObject && AppView.Bundles.CanGetBundleForGameObject(newValue) || AllowLoad2dtexture && AppView.Bundles.CanGetBundleForTexture2D(newValue);
            // The prefix is added only for local resources. With ResourcesPath "Icons/" and value
            // "Gem" and no bundle, the name is "Icons/Gem".
            var objectName = (!AllowLoadLocalResources || usesBundles) ? newValue : ResourcesPath + newValue;

            if (usesBundles)
            {
                // Any running on-demand load is stopped before the source is switched to the
                // bundle.
                ModuleLoader.StopLoadOnDemand();
                ModuleLoader.LoadSource = LoaderBase.LoadSources.RemoteBundle;
            }
            else if (AllowLoadLocalResources)
            {
                ModuleLoader.LoadSource = LoaderBase.LoadSources.LocalResource;
            }
            else
            {
                if (!ContextUpdating && LogLoadingErrors)
                {
                    Debug.LogError("Couldn't load object " + objectName);
                }

                return;
            }

            ModuleLoader.BundleObjectName = objectName;
            ModuleLoader.LoadOnDemand(DestroyInstanceOnUnload);
        }
    }
}
