/*
 * Drives an on-demand ModuleLoader from a name, and the name is the binding's Path text itself. On
 * each change, the remote bundle is chosen when the bundle registry can supply that name.
 * Otherwise a local resource under ResourcesPath is used if allowed, and then the loader is asked
 * to load it. OnAwake has to run first so the loader is resolved.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class ModuleLoaderByName : Assets.Core.Views.Base.Common.Bindings.Core.Binding
    {
        public ModuleLoader ModuleLoader;
        public bool AllowLoadLocalResources;
        public bool AllowLoad2dtexture;
        public bool AllowLoadObject = true;
        public bool LogLoadingErrors = true;

        public bool DestroyInstanceOnUnload;
        public string ResourcesPath;


        protected string _targetProperty;

        protected override void OnAwake()
        {
            // Falls back to a ModuleLoader on the same GameObject. A loader whose LoadType is not
            // OnDemand only triggers a warning and is still kept.
            if (ModuleLoader == null)
            {
                ModuleLoader = GetComponent<ModuleLoader>();
            }
            if (ModuleLoader != null && ModuleLoader.LoadType != LoaderBase.LoadTypes.OnDemand)
            {
                Debug.LogWarning("ModuleLoaderByNameBinding can't use current ModuleLoader! LoadType must be OnDemand!");
            }
        }

        protected override void Bind()
        {
            // The path text is stored as the object name, not a value read through the path.
            _targetProperty = Path.ToString();
        }

        protected override void OnChange()
        {
            if (string.IsNullOrEmpty(_targetProperty)) return;

            string newValue = _targetProperty;
            ApplyNewValue(newValue);

            base.OnChange();
        }

        protected void ApplyNewValue(string newValue)
        {
            // The second test uses Unity's overloaded bool, so a destroyed loader is also skipped.
            if (ModuleLoader == null || !ModuleLoader || string.IsNullOrEmpty(newValue))
            {
                return;
            }

            bool isBundleObject = (AllowLoadObject && AppView.Bundles.CanGetBundleForGameObject(newValue)) ||
                                  (AllowLoad2dtexture && AppView.Bundles.CanGetBundleForTexture2D(newValue));

            // Example: with ResourcesPath "Prefabs/", name "Chest", no bundle match and local
            // resources allowed, the result is "Prefabs/Chest". A bundle match always keeps the
            // bare name.
            string objName = (!AllowLoadLocalResources || isBundleObject) ?
                             (newValue) :
                             (ResourcesPath + newValue);

            if (isBundleObject)
            {
                // Any pending on-demand load is stopped before switching to the bundle source; the
                // local resource branch does no such stop.
                ModuleLoader.StopLoadOnDemand();
                ModuleLoader.LoadSource = LoaderBase.LoadSources.RemoteBundle;
            }
            else if (AllowLoadLocalResources)
            {
                ModuleLoader.LoadSource = LoaderBase.LoadSources.LocalResource;
            }
            else
            {
                // The error is suppressed while the context is updating, and the loader is left
                // untouched.
                if (!ContextUpdating && LogLoadingErrors) Debug.LogError("Couldn't load object " + objName);
                return;
            }

            ModuleLoader.BundleObjectName = objName;
            ModuleLoader.LoadOnDemand(DestroyInstanceOnUnload);
        }
    }
}
