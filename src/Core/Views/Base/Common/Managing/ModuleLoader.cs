/*
 * Concrete loader that places a module instance as a child of the loader, as its sibling, or at
 * the scene root. Load resolves a template from the inspector field, from Resources through a
 * static cache shared by all loaders, or from a remote bundle via AppView.Bundles. AddModule then
 * instantiates it, parents it, restores its local pose, sets its layer, raises ModuleLoaded and
 * handles the stub. A remote object that arrives is kept in ModuleTemplate, so later loads reuse
 * it until StopLoadOnDemand clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class ModuleLoader : LoaderBase
    {
        public enum AddModuleTypes
        {
            AsChild = default(int),
            NearSelf,
            AsRoot
        }

        public AddModuleTypes AddModuleType;

        public GameObject ModuleTemplate;

        public override bool IsNeedInstantiate
        {
            get { return true; }
        }

        /// <summary>
        /// Keyed by BundleObjectName and shared by every ModuleLoader, so a Resources path is
        /// loaded once while the prefab stays alive.
        /// </summary>
        private static readonly Dictionary<string, GameObject> CachedLocalPrefabs = new Dictionary<string, GameObject>();

        protected override void UnsubscribeLoadingGameObject(string objName, System.Action<GameObject> onLoaded)
        {
            AppView.Bundles.UnsubscribeLoadingGameObject(objName, OnObjectLoaded);
        }

        protected override bool CanGetBundleForGameObject(string objName)
        {
            return AppView.Bundles.CanGetBundleForGameObject(BundleObjectName);
        }

        protected override GameObject GetOrWaitGameObject(string objName, bool rise = false, System.Action<GameObject> onLoaded = null)
        {
            return AppView.Bundles.GetOrWaitGameObject(BundleObjectName, RiseLoadPriority, OnObjectLoaded);
        }

        protected override void Load()
        {
            EnableStub();

            if (LoadSource == LoadSources.LocalResource)
            {
                if (string.IsNullOrEmpty(BundleObjectName))
                    return;

                GameObject template;
                // A cached entry that Unity now reports as null is loaded again.
                if (!CachedLocalPrefabs.TryGetValue(BundleObjectName, out template) || template == null)
                {
                    ModuleTemplate = Resources.Load<GameObject>(BundleObjectName);
                    if (ModuleTemplate != null)
                        CachedLocalPrefabs[BundleObjectName] = ModuleTemplate;
                    else
                    {
                        // A missing resource stops the load with only a warning; no Instance is
                        // made and the stub stays enabled.
                        Log.Warn(string.Format("No template loaded: {0}", BundleObjectName));
                        return;
                    }
                }
                else
                {
                    ModuleTemplate = template;
                }
            }

            // LocalPrefab and a resolved LocalResource go straight to AddModule. RemoteBundle does
            // so only once ModuleTemplate holds a previously delivered object; otherwise it starts
            // the bundle request.
            if (LoadSource != LoadSources.RemoteBundle || ModuleTemplate)
            {
                AddModule(ModuleTemplate);
            }
            else
            {
                TryLoadBundle();
            }
        }

        protected override void OnObjectLoaded(GameObject obj)
        {
            // Stored before the base call, so later Load calls add this object without another
            // bundle request.
            ModuleTemplate = obj;
            base.OnObjectLoaded(obj);
        }

        public override void StopLoadOnDemand()
        {
            if (LoadType != LoadTypes.OnDemand)
                return;

            // Clearing the template forces the next on-demand load to request the bundle again.
            ModuleTemplate = null;
            base.StopLoadOnDemand();
        }

        protected override void ProcessLoaded(GameObject go)
        {
            AddModule(go);
        }

        protected void AddModule(GameObject go)
        {
            if (!go)
            {
                Log.Error("ModuleLoader fail: 'Module' is null @" + gameObject.name, null, this);
                return;
            }

            // A loader keeps one instance: a load while Instance is set does nothing, so Unload
            // has to run first, as it does in LoadOnDemand.
            if (Instance)
            {
                return;
            }

            var instance = IsNeedInstantiate ? InstantiateModule(go) : go;


            if (!instance)
            {
                Log.Error("ModuleLoader fail: Couldn't instantiate module @" + gameObject.name, null, this);
                return;
            }

            // The local pose is read before parenting because SetParent keeps the world pose and
            // would change these values. Restoring them afterwards puts the module at the
            // template's own offsets relative to its new parent. Example: a template at local (0,
            // 1, 0) under an unrotated, unit-scale loader at (10, 0, 0) ends up at world (10, 1,
            // 0) with AsChild.
            var pos = instance.transform.localPosition;
            var rot = instance.transform.localEulerAngles;
            var scale = instance.transform.localScale;

            switch (AddModuleType)
            {
                case AddModuleTypes.NearSelf:
                    // NearSelf makes the module a sibling of the loader and uses the parent's
                    // layer.
                    instance.transform.SetParent(transform.parent);
                    if (SetLoaderLayer)
                    {
                        instance.gameObject.SetLayer(transform.parent.gameObject.layer);
                    }
                    break;
                case AddModuleTypes.AsChild:
                    instance.transform.SetParent(transform);
                    if (SetLoaderLayer)
                    {
                        instance.gameObject.SetLayer(transform.gameObject.layer);
                    }
                    break;
                // AsRoot leaves the instance unparented.
                case AddModuleTypes.AsRoot:
                    break;
            }

            instance.transform.localPosition = pos;
            instance.transform.localEulerAngles = rot;
            instance.transform.localScale = scale;

            OnModuleLoaded(instance);

            if (!DestroyStubAfterLoad && !DisableStubAfterLoad)
            {
                return;
            }
            // With AsChild and the loader's own GameObject as the stub, hiding or destroying the
            // stub would take the new child with it, so the stub is kept.
            if (AddModuleType == AddModuleTypes.AsChild && gameObject == Stub)
            {
                Debug.LogError("Cannot destroy module loader because it will destroy module instance");
                return;
            }
            DestroyStub();
        }

        protected override void Awake()
        {
            // Load adds a preset ModuleTemplate directly, so a RemoteBundle loader with one would
            // never request its bundle. This is logged as a configuration error, but loading
            // continues.
            if (LoadSource == LoadSources.RemoteBundle && ModuleTemplate != null)
            {
                Log.Error("Module Loader wrong configuration: Remote bundle source with predefined ModuleTemplate",
                    null, gameObject);
            }
            base.Awake();
        }
    }
}
