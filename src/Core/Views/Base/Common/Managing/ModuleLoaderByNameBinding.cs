/*
 * Binds a view-model property to an on-demand ModuleLoader. The property's raw value is converted
 * to text and passed through Format, and the result picks either a remote bundle or a local
 * resource under ResourcesPath before the loader is asked to load it. Bind applies the current
 * value once and then subscribes OnChange to the property, so later changes reload the module.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class ModuleLoaderByNameBinding : Assets.Core.Views.Base.Common.Bindings.Core.Binding
    {
        public ModuleLoader ModuleLoader;
        public bool AllowLoadLocalResources;
        public bool AllowLoad2dtexture;
        public bool AllowLoadObject = true;
        public bool LogLoadingErrors = true;

        public bool DestroyInstanceOnUnload;
        public string ResourcesPath;

        /// <summary>
        /// Composite format with the property text as {0}; for example "Icon_{0}" with a value of 5
        /// gives "Icon_5".
        /// </summary>
        public string Format = "{0}";

        protected Assets.Core.ViewModel.Common.Contextes.Core.Property _targetProperty;
        /// <summary>
        /// Last property value as text, before formatting.
        /// </summary>
        protected string _targetName;

        protected override void OnAwake()
        {
            // Uses a ModuleLoader on the same GameObject when none is assigned. A loader with
            // another LoadType only triggers a warning and is still used.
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
            _targetProperty = FindProperty(Path);
            // When the path resolves to no property, nothing is loaded and no change handler is
            // attached, so OnChange stays a no-op.
            if (_targetProperty == null) return;

            // A null raw value is formatted as an empty string; with the default Format,
            // ApplyNewValue then ignores it.
            _targetName = System.Convert.ToString(_targetProperty.GetRawValue());
            string newValue = string.Format(Format, _targetName);
            ApplyNewValue(newValue);

            // The handler is attached after the first load, so the initial value is applied here
            // by Bind itself.
            _targetProperty.OnChange += OnChange;
        }

        protected override void OnChange()
        {
            if (_targetProperty == null) return;

            // Re-reads the value from the property instead of relying on the cached _targetName.
            _targetName = System.Convert.ToString(_targetProperty.GetRawValue());
            string newValue = string.Format(Format, _targetName);
            ApplyNewValue(newValue);
            
            base.OnChange();
        }

        protected void ApplyNewValue(string newValue)
        {
            // !ModuleLoader uses Unity's overloaded bool, which also rejects a destroyed loader.
            if (ModuleLoader == null || !ModuleLoader || string.IsNullOrEmpty(newValue))
            {
                return;
            }
                        
            bool isBundleObject = (AllowLoadObject && AppView.Bundles.CanGetBundleForGameObject(newValue)) ||
                                  (AllowLoad2dtexture && AppView.Bundles.CanGetBundleForTexture2D(newValue));

            // The ResourcesPath prefix is added only for local loading, so "Prefabs/" plus "Chest"
            // gives "Prefabs/Chest" locally, while bundle names stay bare.
            string objName = (!AllowLoadLocalResources || isBundleObject) ? 
                             (newValue) :
                             (ResourcesPath + newValue);
            
            if (isBundleObject)
            {
                // Stops any on-demand load in progress before redirecting the loader to a bundle.
                ModuleLoader.StopLoadOnDemand();
                ModuleLoader.LoadSource = LoaderBase.LoadSources.RemoteBundle;
            }
            else if (AllowLoadLocalResources)
            {
                ModuleLoader.LoadSource = LoaderBase.LoadSources.LocalResource;
            }
            else
            {
                // No source fits, so this logs unless the context is mid-update and leaves the
                // loader untouched.
                if(!ContextUpdating && LogLoadingErrors) Debug.LogError("Couldn't load object " + objName);
                return;
            }

            ModuleLoader.BundleObjectName = objName;
            ModuleLoader.LoadOnDemand(DestroyInstanceOnUnload);
        }
    }
}
