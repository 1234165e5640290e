/*
 * Base for components that bring a module GameObject into the scene and tie its lifetime to the
 * loader's own Unity events. LoadType picks when the abstract Load runs, and UnloadType decides
 * what happens to Instance when the loader is disabled or destroyed. LoadSource tells a subclass
 * whether to load from a prefab, a Resources path or a remote bundle. For remote bundles,
 * TryLoadBundle either gets the object at once or records its name in _waitingBundleObject and
 * waits for OnObjectLoaded, which clears the name and passes the object to ProcessLoaded.
 * Subclasses call OnModuleLoaded to store Instance and raise ModuleLoaded.
 */
using System;
using System.Collections;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Core.Views.Base.Common.Managing
{
    public abstract class LoaderBase : MonoBehaviour
    {
        public enum LoadSources
        {
            LocalPrefab = default(int),
            RemoteBundle,
            LocalResource
        }

        public enum LoadTypes
        {
            OnAwake = default(int),
            OnEnable,
            Delayed,
            OnDemand,
            OnFirstFixedUpdate
        }

        public enum UnloadTypes
        {
            Never = default(int),
            DisableOnly,
            DestroyOnDisable,
            DestroyOnDestroy
        }

        /// <summary>
        /// OnAwake loads in Awake and OnEnable on each enable; Delayed and OnFirstFixedUpdate load
        /// from the Start coroutine; OnDemand loads only through LoadOnDemand.
        /// </summary>
        public LoadTypes LoadType;
        /// <summary>
        /// Never keeps the instance, and DisableOnly hides and shows it along with the loader.
        /// DestroyOnDisable destroys it on disable, and DestroyOnDestroy destroys it when the
        /// loader is destroyed.
        /// </summary>
        public UnloadTypes UnloadType;
        public LoadSources LoadSource;

        public float DelaySeconds;

        public string BundleObjectName;
        public bool RiseLoadPriority;

        /// <summary>
        /// When both stub flags are false, the stub is left alone after a load. When
        /// DisableStubAfterLoad is set, it takes precedence over destroying.
        /// </summary>
        public bool DestroyStubAfterLoad;

        public bool DisableStubAfterLoad;

        public GameObject Stub;

        public event Action ModuleLoaded;

        public GameObject Instance { get; private set; }

        public bool IsLoading
        {
            // A load counts as pending exactly while a bundle object name is being waited on; null
            // or empty means idle.
            get { return !string.IsNullOrEmpty(_waitingBundleObject); }
        }

        private string _waitingBundleObject;

        public abstract bool IsNeedInstantiate { get; }

        protected abstract void UnsubscribeLoadingGameObject(string objName, Action<GameObject> onLoaded);

        protected abstract bool CanGetBundleForGameObject(string objName);

        protected abstract GameObject GetOrWaitGameObject(string objName, bool rise = false, Action<GameObject> onLoaded = null);

        protected abstract void Load();

        /// <summary>
        /// Sets the lodaer layer depending on it's parent.
        /// For the case when layer shouldn't be changed when us loader is overlapped by any layer
        /// </summary>
        public bool SetLoaderLayer = true;

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void LoadOnDemand(bool destroyInstance = true)
        {
            if (LoadType == LoadTypes.OnDemand)
            {
                // With destroyInstance false, the current Instance is only forgotten and its
                // GameObject stays in the scene before the fresh Load.
                Unload(destroyInstance);
                Load();
            }
        }

        public virtual void StopLoadOnDemand()
        {
            if (LoadType != LoadTypes.OnDemand)
            {
                return;
            }
            // Unsubscribes from the pending bundle, then clears the name so that OnEnable does not
            // resume it.
            StopWaitForLoad();
            _waitingBundleObject = null;
        }

        protected virtual void Awake()
        {
            if (LoadType == LoadTypes.OnAwake)
            {
                Load();
            }
        }

        /// <summary>
        /// Returning IEnumerator makes Unity run Start as a coroutine. Delayed waits DelaySeconds
        /// of scaled time, and OnFirstFixedUpdate waits for the next fixed update before loading.
        /// </summary>
        protected IEnumerator Start()
        {
            switch (LoadType)
            {
                case LoadTypes.Delayed:
                    yield return new WaitForSeconds(DelaySeconds);
                    Load();
                    break;
                case LoadTypes.OnFirstFixedUpdate:
                    yield return new WaitForFixedUpdate();
                    Load();
                    break;
            }
        }

        protected virtual void OnEnable()
        {
            if (LoadType == LoadTypes.OnEnable)
            {
                Load();
            }
            // With DisableOnly, an instance hidden in OnDisable is shown again. Load runs first,
            // and ModuleLoader's AddModule returns early when Instance already exists.
            if (Instance && (UnloadType == UnloadTypes.DisableOnly))
            {
                Instance.SetActive(true);
            }
            // A bundle wait interrupted by OnDisable is requested again here.
            TryResumeDownLoad();
        }

        protected virtual void OnDestroy()
        {
            if (UnloadType == UnloadTypes.DestroyOnDestroy)
            {
                Unload(true);
            }
        }

        protected virtual void OnDisable()
        {
            if (Instance)
            {
                if (UnloadType == UnloadTypes.DisableOnly)
                {
                    Instance.SetActive(false);
                }
                else if (UnloadType == UnloadTypes.DestroyOnDisable)
                {
                    Unload(true);
                }
            }
            else
            {
                // With no instance yet, the bundle callback is dropped. The waited name is kept
                // unless UnloadType is DestroyOnDisable, so re-enabling resumes the download.
                StopWaitForLoad();

                if (UnloadType == UnloadTypes.DestroyOnDisable)
                {
                    _waitingBundleObject = null;
                }
            }
        }

        protected virtual void OnModuleLoaded(GameObject go)
        {
            Instance = go;
            if (ModuleLoaded != null)
            {
                ModuleLoaded();
            }
        }

        protected virtual GameObject InstantiateModule(GameObject go)
        {
            return Object.Instantiate(go);
        }

        protected virtual void ProcessLoaded(GameObject go)
        {
        }

        protected void EnableStub()
        {
            if (Stub != null && DisableStubAfterLoad)
            {
                Stub.SetActive(true);
            }
        }

        protected virtual void DestroyStub()
        {
            // Deactivating lets EnableStub show the stub again on the next Load; otherwise the
            // stub is destroyed. Stub must be set when DisableStubAfterLoad is true.
            if (DisableStubAfterLoad)
            {
                Stub.SetActive(false);
            }
            else
            {
                Destroy(Stub);
            }
        }

        protected void TryLoadBundle()
        {
            if (IsLoading)
            {
                // Any earlier wait is cancelled first, so OnObjectLoaded stays subscribed at most
                // once.
                UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded);
                _waitingBundleObject = null;
            }

            if (string.IsNullOrEmpty(BundleObjectName))
            {
                Log.Error("ModuleLoader: Cannot load bundle for empty BundleObjectName", null, gameObject);
                return;
            }
            if (!CanGetBundleForGameObject(BundleObjectName))
            {
                Log.Error(
                    string.Format("ModuleLoader: Bundle for object {0} does not exist", BundleObjectName),
                    null, gameObject);
                return;
            }

            // An object that is already available is delivered synchronously. Otherwise the name
            // is stored and OnObjectLoaded is left as the callback for later.
            var go = GetOrWaitGameObject(BundleObjectName, RiseLoadPriority, OnObjectLoaded);
            if (go)
            {
                OnObjectLoaded(go);
            }
            else
            {
                _waitingBundleObject = BundleObjectName;
            }
        }

        protected virtual void OnObjectLoaded(GameObject obj)
        {
            // The wait ends whether or not an object arrived; a null object is only logged and
            // leaves Instance unchanged.
            _waitingBundleObject = null;
            if (obj)
            {
                ProcessLoaded(obj);
            }
            else
            {
                Log.ErrorFormat("ModuleLoader: Failed to load bundle object = {0}", BundleObjectName);
            }
        }

        private void StopWaitForLoad()
        {
            // Only remote-bundle loads have a subscription to cancel. The name is left as it is
            // for TryResumeDownLoad.
            if (LoadSource == LoadSources.RemoteBundle && IsLoading && AppView.Bundles != null)
            {
                UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded);
            }
        }
        
        protected virtual void TryResumeDownLoad()
        {
            if (!IsLoading || LoadSource != LoadSources.RemoteBundle)
            {
                return;
            }
            TryLoadBundle();
        }

        protected virtual void Unload(bool destroyInstance)
        {
            if (!Instance)
                return;

            if (destroyInstance)
            {
                // Unity defers Destroy to the end of the frame, but Instance is cleared at once,
                // so a following Load creates a new instance.
                Destroy(Instance);
            }
            Instance = null;
        }
    }
}
