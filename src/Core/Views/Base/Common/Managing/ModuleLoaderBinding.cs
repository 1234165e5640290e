/*
 * Turns each bound text value into a load request on a ModuleLoader. OnAwake takes the loader from
 * the same object when none is assigned, and warns unless that loader loads on demand. Each
 * non-empty value then picks a source (remote bundle or local resource), sets the loader's object
 * name and starts the load. A value that neither source can serve is dropped, with an error logged
 * unless the context is updating or LogLoadingErrors is off.
 */
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    /// <summary>
    /// Loads the module named by the bound text, put through Format, with an on-demand
    /// ModuleLoader: from a bundle when one holds that name, otherwise from ResourcesPath when
    /// local resources are allowed.
    /// </summary>
    public class ModuleLoaderBinding : TextBinding
    {
        public ModuleLoader ModuleLoader;
        public bool AllowLoadLocalResources;
        public bool AllowLoad2dtexture;
        public bool AllowLoadObject = true;
        public bool LogLoadingErrors = true;

        public bool DestroyInstanceOnUnload;
        public string ResourcesPath;

        protected override void OnAwake()
        {
            if (ModuleLoader == null)
            {
                ModuleLoader = GetComponent<ModuleLoader>();
            }
            if (ModuleLoader != null && ModuleLoader.LoadType != LoaderBase.LoadTypes.OnDemand)
            {
                Debug.LogWarning("ModuleLoaderBinding can't use current ModuleLoader! LoadType must be OnDemand!");
            }
        }

        protected override void ApplyNewValue(string newValue)
        {
            // The !ModuleLoader test also catches a destroyed Unity object, which the plain null
            // check misses. An empty value returns here and changes nothing on the loader.
            if (ModuleLoader == null || !ModuleLoader || string.IsNullOrEmpty(newValue))
            {
                return;
            }

            // Only the kinds that are switched on are looked up, so with AllowLoadObject off a
            // GameObject bundle of that name is ignored.
            bool isBundleObject = (AllowLoadObject && AppView.Bundles.CanGetBundleForGameObject(newValue)) ||
                                  (AllowLoad2dtexture && AppView.Bundles.CanGetBundleForTexture2D(newValue));

            // Only a local resource gets the ResourcesPath prefix, and bundle names stay as given.
            // With ResourcesPath "UI/", value "Shop" and no bundle, the name is "UI/Shop".
            string objName = (!AllowLoadLocalResources || isBundleObject) ? newValue : ResourcesPath + newValue;

            if (isBundleObject)
            {
                // Any on-demand load that is running is stopped before the source is switched to
                // the remote bundle.
                ModuleLoader.StopLoadOnDemand();
                ModuleLoader.LoadSource = LoaderBase.LoadSources.RemoteBundle;
            }
            else if (AllowLoadLocalResources)
            {
                ModuleLoader.LoadSource = LoaderBase.LoadSources.LocalResource;
            }
            else
            {
                if (!ContextUpdating && LogLoadingErrors) Debug.LogError("Couldn't load object " + objName);
                return;
            }

            ModuleLoader.BundleObjectName = objName;
            // Each request passes DestroyInstanceOnUnload along with it.
            ModuleLoader.LoadOnDemand(DestroyInstanceOnUnload);
        }
    }
}
