/*
 * Downloads the Unity asset bundles listed in the settings manifest and hands out the textures,
 * sprites, game objects and scenes inside them by asset name, either at once or through callbacks
 * when their bundle arrives. Initialize maps every manifest asset name to an item, and Load queues
 * the required bundles and their parent bundles in _loadingBundles. A single coroutine,
 * ProcessBundleLoading, takes one bundle at a time, downloads it through the Unity cache, retries
 * failures in rounds and moves finished or failed bundles to _loadedBundles. A bundle whose
 * parents are still queued is held as waiting, with its AssetBundle in _cachedAssetBundles, until
 * ResolveDependecies processes it. When the loop drains the queue, RequiredLoaded reports the
 * outcome for the required bundles and, on success, the optional bundles are queued the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Login.Bundles;
using Assets.Core.Model.Gameplay.Users;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.Base.Common.Bundles
{
    /// <summary>
    /// Derives from MonoBehaviour because all downloading runs in coroutines started on this
    /// component, so StopAllCoroutines in Uninitialize also halts loading.
    /// </summary>
    public class BundleManager : MonoBehaviour, IBundleManager
    {
        #region private static fields

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The maximum number of load round attempts.
        /// </summary>
        private const int MaxLoadAttemptsRounds = 3;

        /// <summary>
        /// Seconds to wait per failed attempt before the next attempt.
        /// </summary>
        private const int LoadingAttemptsBeforePostpone = 3;

        #endregion

        #region public static fields

        /// <summary>
        /// Static, so it applies to every instance. When true, StartLoadRequired,
        /// TryEnqueueBundleLoading and StartBundleLoading return early: nothing is downloaded, and
        /// Load never raises RequiredLoaded.
        /// </summary>
        public static bool DisableBundlesLoad;

        #endregion

        #region private fields

        /// <summary>
        /// One entry per asset name across all bundles. Keys compare ignoring case, and when two
        /// bundles name the same asset the first one in the manifest wins.
        /// </summary>
        private readonly Dictionary<string, BundleObjectItem> _bundleObjectItems = new Dictionary<string, BundleObjectItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Queue of bundles still to download. Position matters: raising priority moves an entry to
        /// the end, and a failed entry sent to the next round is inserted at index 0.
        /// GetNextBundleToProcess favours later entries on ties.
        /// </summary>
        private readonly List<BundleProcessingItem> _loadingBundles = new List<BundleProcessingItem>();
        /// <summary>
        /// Bundles whose download has ended, in any state: loaded, waiting for parent bundles, or
        /// failed. Membership here is what stops a bundle from being queued again.
        /// </summary>
        private readonly List<BundleProcessingItem> _loadedBundles = new List<BundleProcessingItem>();
        /// <summary>
        /// AssetBundles that were downloaded but not yet unpacked into objects, either because the
        /// bundle still waits for its parents or because nothing referenced it yet. GetLoadedObject
        /// and ResolveDependecies unpack from here.
        /// </summary>
        private readonly Dictionary<BundleProcessingItem, AssetBundle> _cachedAssetBundles = new Dictionary<BundleProcessingItem, AssetBundle>();
        /// <summary>
        /// AssetBundles kept open after unpacking (scene bundles, parents of other bundles, or
        /// bundles unpacked on demand). Uninitialize unloads them with Unload(true).
        /// </summary>
        private readonly HashSet<AssetBundle> _assetBundlesForUnload = new HashSet<AssetBundle>();

        /// <summary>
        /// Count of required bundles found in the manifest, not of assets; it is the denominator of
        /// Progress. It drops by one for each dequeued bundle whose group is disabled.
        /// </summary>
        private int _totalObjects;

        /// <summary>
        /// Bundle group numbers that are never queued or downloaded. Filled in Initialize from the
        /// settings.
        /// </summary>
        private List<int> _preloadDisabledGroups;

        private Manifest _manifest;
        /// <summary>
        /// Language part of the current culture name, for example "en" from "en-US". It is passed
        /// to each new BundleProcessingItem and to the LocaleExists checks.
        /// </summary>
        private string _localePrefix;
        private bool _initialized;
        /// <summary>
        /// True while ProcessBundleLoading runs, so StartBundleLoading never starts a second loop.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Progress event queued by Load and queued again each time Progress rises.
        /// </summary>
        private GlobalEventGameLoadingProgress _currentEvent;

        /// <summary>
        /// Download in flight. Uninitialize disposes it when it stops the coroutines mid-download.
        /// </summary>
        private WWW _currentWWW;
        /// <summary>
        /// ProgressUpdater stores the WWW error here before disposing the request, so the main loop
        /// can still report the failure once its yield on the request returns.
        /// </summary>
        private string _errorForDisposedWWW;

        //from set process until bundles loading finished
        private List<BundleProcessingItem> _processingBundlesList;

        #endregion

        #region public events

        /// <summary>
        /// Raised with a null exception when at least one required bundle is not in the Unity cache
        /// for its version, so a real download is needed.
        /// </summary>
        public event Action<Exception> RequiredDownloadingStarted;
        /// <summary>
        /// Raised with null when all required bundles loaded, or with a WebException when any of
        /// them failed. Progress is only updated while this has subscribers.
        /// </summary>
        public event Action<Exception> RequiredLoaded;

        #endregion

        #region public properties

        /// <summary>
        /// URL of the bundle being downloaded; null between downloads.
        /// </summary>
        public string CurrentLoadingBundle { get; private set; }

        /// <summary>
        /// Percent of the current download, truncated: a WWW progress of 0.427 gives 42.
        /// </summary>
        public int CurrentProgress { get; private set; }

        /// <summary>
        /// Overall fraction (entries in _loadedBundles + current download progress) /
        /// _totalObjects, which only ever increases. With 2 bundles finished, the current one at
        /// 0.5 and 5 in total, it is 0.5.
        /// </summary>
        public float Progress { get; private set; }

        /// <summary>
        /// Bundle the loop is handling. It stays set for one frame after its download, and
        /// TryEnqueueBundleLoading returns it for the same bundle in that time.
        /// </summary>
        public BundleProcessingItem Processing { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// Must run on the main thread and only once per Uninitialize. A null manifest leaves the
        /// manager initialized with no asset items, so every lookup then fails.
        /// </summary>
        public void Initialize()
        {
            AppModel.MainThread.CheckCurrent();

            if (_initialized)
            {
                Log.Error("[BM]: Already initialized");
                return;
            }

            _initialized = true;
            // Group 1 is excluded when animations are disabled in the settings; otherwise no group
            // is excluded.
            _preloadDisabledGroups = new List<int>(GetDisableBundleGroups());

            _manifest = AppModel.Settings.Bundles.Manifest;
            if (_manifest == null)
            {
                Log.Warn("[BM]: Bundle Manifest: <none>");
                return;
            }

            // Unloads objects held by items from an earlier Initialize, because Uninitialize does
            // not clear _bundleObjectItems.
            RemoveBundleObjects();
            CreateBundlesCache();

            Log.InfoFormat("[BM]: Bundle Manifest: root '{0}', suffix '{1}'", _manifest.BundlesUrl, _manifest.UrlSuffix);

            if (_manifest.Bundles == null || _manifest.Bundles.Count <= 0)
            {
                Log.InfoFormat("[BM]: Bundles to load: <none>");
                return;
            }

            Log.InfoFormat("[BM]: BundleManager: Total bundles = {0}, required bundles = {1}, optional bundles = {2}", _manifest.Bundles.Count, _manifest.RequiredBundles.Count, _manifest.OptionalBundles.Count);
        }

        /// <summary>
        /// Returns the manager to its uninitialized state. Event subscribers are dropped, and every
        /// AssetBundle still held is unloaded with Unload(true), which also destroys objects loaded
        /// from it. Asset items stay until the next Initialize.
        /// </summary>
        public void Uninitialize()
        {
            AppModel.MainThread.CheckCurrent();

            if (!_initialized)
            {
                return;
            }

            // Stopping the coroutines first keeps ProcessBundleLoading and ProgressUpdater from
            // touching the fields reset below.
            StopAllCoroutines();

            if (_currentWWW != null)
            {
                _currentWWW.Dispose();
                _currentWWW = null;
            }

            _preloadDisabledGroups = null;
            _manifest = null;
            _localePrefix = null;
            _initialized = false;
            _totalObjects = 0;
            _loading = false;
            _currentEvent = null;
            _errorForDisposedWWW = null;

            Processing = null;
            _processingBundlesList = null;

            CurrentLoadingBundle = null;
            CurrentProgress = 0;
            Progress = 0;

            RequiredDownloadingStarted = null;
            RequiredLoaded = null;

            _loadingBundles.Clear();
            _loadedBundles.Clear();

            foreach (AssetBundle assetBundle in _cachedAssetBundles.Values)
            {
                if (assetBundle)
                {
                    assetBundle.Unload(true);
                }
            }

            _cachedAssetBundles.Clear();

            foreach (AssetBundle assetBundle in _assetBundlesForUnload)
            {
                if (assetBundle)
                {
                    assetBundle.Unload(true);
                }
            }

            _assetBundlesForUnload.Clear();
        }

        /// <summary>
        /// Only the language before the first '-' is kept, so "pt-BR" gives "pt". Split always
        /// yields at least one part. Bundles queued before a later call keep the prefix they were
        /// created with.
        /// </summary>
        public void SetLocale(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                _localePrefix = null;
                return;
            }

            string[] parts = cultureInfo.Name.Split('-');
            _localePrefix = parts.Length > 0 ? parts[0] : null;
        }

        /// <summary>
        /// Clears only the download queue, so already finished or failed bundles stay in
        /// _loadedBundles and are not fetched again.
        /// </summary>
        public void Load(GlobalEventGameLoadingProgress progressEvent)
        {
            StaticEvent.DispatchEnqueue(_currentEvent = progressEvent);

            _loadingBundles.Clear();
            StartLoadRequired();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Releases every unpacked object and empties the name map.
        /// </summary>
        private void RemoveBundleObjects()
        {
            foreach (BundleObjectItem bundleObject in _bundleObjectItems.Values)
            {
                bundleObject.UnloadObject();
            }

            _bundleObjectItems.Clear();
        }

        /// <summary>
        /// Yields 1 when animations are disabled in the settings; otherwise yields nothing.
        /// </summary>
        private IEnumerable<int> GetDisableBundleGroups()
        {
            if (AppModel.Settings.AnimationEnabled == SettingState.Disabled)
            {
                yield return 1;
            }
        }

        /// <summary>
        /// Fills the name map from every asset of every bundle. Bundles without an asset list add
        /// nothing.
        /// </summary>
        private void CreateBundlesCache()
        {
            _bundleObjectItems.Clear();

            if (_manifest.Bundles == null)
            {
                Log.Warn("[BM]: Failed to create BundlesCache! No bundles in manifest found!");
                return;
            }

            foreach (var bundle in _manifest.Bundles)
            {
                if (bundle.Assets == null)
                {
                    continue; //nothing to load
                }

                foreach (var asset in bundle.Assets)
                {
                    // A duplicate name is logged and skipped, so the asset keeps pointing at the
                    // bundle listed first.
                    if (_bundleObjectItems.ContainsKey(asset.Name))
                    {
                        Log.ErrorFormat("[BM]: Manifest already contains object with same name [BundleName: {0}, ObjectName: {1}, ObjectType: {2}]", bundle.Name, asset.Name, asset.Type);
                        continue;
                    }

                    // Keys are the manifest names as given, and the dictionary compares them
                    // ignoring case, so lookups with a lower-cased name still find them.
                    _bundleObjectItems.Add(asset.Name, BundleObjectItem.CreateBundleObjectItem(bundle, asset));
                }
            }
        }

        /// <summary>
        /// Invokes the handler only when it has subscribers; the exception is null on success.
        /// </summary>
        private void Dispatch(Action<Exception> e, Exception exception = null)
        {
            if (e != null)
            {
                e(exception);
            }
        }

        /// <summary>
        /// True only when the name is in the manifest with the scene type. It says nothing about
        /// whether the bundle is loaded.
        /// </summary>
        public bool CanGetBundleForScene(string objName)
        {
            return CanGetBundleForAsset(objName, Asset.Types.Scene);
        }

        public bool CanGetBundleForGameObject(string objName)
        {
            return CanGetBundleForAsset(objName, Asset.Types.GameObject);
        }

        public bool CanGetBundleForTexture2D(string objName)
        {
            return CanGetBundleForAsset(objName, Asset.Types.Texture);
        }

        public bool CanGetBundleForSprite(string objName)
        {
            return CanGetBundleForAsset(objName, Asset.Types.Sprite);
        }

        /// <summary>
        /// Returns the object if it is already unpacked or its bundle is cached; otherwise null,
        /// without starting any download.
        /// </summary>
        public GameObject GetGameObject(string objName)
        {
            return GetLoadedObject<GameObject>(objName, Asset.Types.GameObject);
        }

        /// <summary>
        /// Returns the object when it is available now; otherwise returns null and queues its
        /// bundle. A rise of true moves an already queued bundle to the end of the queue, ahead in
        /// ties.
        /// </summary>
        public GameObject GetOrWaitGameObject(string objName, bool rise = false, Action<GameObject> onLoaded = null, Action<string> onError = null)
        {
            return GetOrWait(objName, Asset.Types.GameObject, rise, onLoaded, onError);
        }

        /// <summary>
        /// Scenes have no object to hand back, so onLoaded receives null once the scene's bundle is
        /// loaded.
        /// </summary>
        public void GetOrWaitScene(string sceneName, bool rise = false, Action<GameObject> onLoaded = null, Action<string> onError = null)
        {
            BundleObjectItem<GameObject> scene = GetBundleItem<GameObject>(sceneName, Asset.Types.Scene);
            if (scene != null && scene.IsLoaded && onLoaded != null)
            {
                onLoaded(null);
                return;
            }

            GetOrWait(sceneName, Asset.Types.Scene, rise, onLoaded, onError);
        }

        public Texture GetTexture(string objName)
        {
            return GetLoadedObject<Texture>(objName, Asset.Types.Texture);
        }

        public Texture GetOrWaitTexture(string objName, bool rise = false, Action<Texture> onLoaded = null, Action<string> onError = null)
        {
            return GetOrWait(objName, Asset.Types.Texture, rise, onLoaded, onError);
        }

        public Sprite GetOrWaitSprite(string objName, bool rise = false, Action<Sprite> onLoaded = null, Action<string> onError = null)
        {
            return GetOrWait(objName, Asset.Types.Sprite, rise, onLoaded, onError);
        }

        /// <summary>
        /// Checks in order: manifest set, name known with the right type, object already available,
        /// bundle already failed. Only then are the callbacks subscribed, before any enqueue. A
        /// waiting bundle just keeps the callbacks until ResolveDependecies handles it. A localized
        /// bundle with no match for the current locale calls onError at once. In every case except
        /// an immediate hit the result is null.
        /// </summary>
        private T GetOrWait<T>(string objName, Asset.Types type, bool rise, Action<T> onLoaded, Action<string> onError) where T : UnityEngine.Object
        {
            if (_manifest == null)
            {
                //"Manifest is not loaded because some manifest loading has not finished yet
                Log.ErrorFormat("[BM]: Object cannot be loaded because manifest has not been set yet.\nObject name: '{0}'", objName);
                return null;
            }

            var item = GetBundleItem<T>(objName, type);
            if (item == null)
            {
                Log.ErrorFormat("[BM]: Can't resolve bundle by object name.\nObject name: '{0}'", objName);
                return null;
            }

            T loadedObject = GetLoadedObject<T>(item);
            if (loadedObject)
            {
                return loadedObject;
            }

            //call before to prevent loading now nor later on event dispatch after error
            BundleProcessingItem loadedBundle = _loadedBundles.Find(p => p.Bundle == item.Bundle);
            // A failed bundle calls onError directly and returns before subscribing, so the
            // callbacks are never kept on a bundle that will not load.
            if (loadedBundle != null && loadedBundle.IsFailed())
            {
                Log.Warn("[BM]: Couldn't load object for " + objName);
                if (onError != null)
                    onError(objName);

                return null;
            }

            if (onLoaded != null)
            {
                item.OnLoaded += onLoaded;
            }

            if (onError != null)
            {
                item.OnError += onError;
            }

            if (loadedBundle != null && loadedBundle.IsWaitng())
            {
                //the bundle is already loaded but has a waiting status - we should wait until it will be 
                return null;
            }

            Bundle bundle = item.Bundle;
            if (bundle.IsLocalized && !bundle.LocaleExists(_localePrefix))
            {
                if (onError != null)
                    onError(objName);
                return null;
            }

            // Queues the bundle and records this item as a reference, so Process unpacks it when
            // the download ends.
            EnqueueBundleItem(item, rise);
            return null;
        }

        /// <summary>
        /// The map already ignores case, so lower-casing the name changes nothing for the lookup.
        /// </summary>
        private bool CanGetBundleForAsset(string objName, Asset.Types type)
        {
            BundleObjectItem item;
            if (!_bundleObjectItems.TryGetValue(objName.ToLowerInvariant(), out item))
            {
                return false;
            }

            return item != null && item.Type == type;
        }

        private T GetLoadedObject<T>(string objName, Asset.Types type) where T : UnityEngine.Object
        {
            return GetLoadedObject(GetBundleItem<T>(objName, type));
        }

        /// <summary>
        /// If the item has no object yet but its bundle loaded and was cached because nothing
        /// referenced it, this unpacks the whole bundle now, ignoring references. The AssetBundle
        /// then moves from the cache to the set unloaded in Uninitialize.
        /// </summary>
        private T GetLoadedObject<T>(BundleObjectItem<T> item) where T : UnityEngine.Object
        {
            if (item == null)
            {
                return null;
            }

            if (item.LoadedObject)
            {
                return item.LoadedObject;
            }

            BundleProcessingItem loadedBundle = _loadedBundles.Find(p => p.Bundle == item.Bundle);
            // A waiting bundle must not be unpacked until its parent bundles have loaded.
            if (loadedBundle == null || loadedBundle.IsWaitng())
            {
                return null;
            }

            AssetBundle assetBundle;
            if (!_cachedAssetBundles.TryGetValue(loadedBundle, out assetBundle) || !assetBundle)
            {
                return null;
            }

            int loadedObjectsCount;
            // Process checks the parents again and can mark the bundle waiting, leaving it cached
            // and this call returning null.
            if (!Process(loadedBundle, assetBundle, out loadedObjectsCount, true))
            {
                return null;
            }

            _cachedAssetBundles.Remove(loadedBundle);
            _assetBundlesForUnload.Add(assetBundle);

            return item.LoadedObject;
        }

        /// <summary>
        /// Null for an unknown name, a type mismatch, or an item whose object type is not T.
        /// </summary>
        private BundleObjectItem<T> GetBundleItem<T>(string objName, Asset.Types type) where T : UnityEngine.Object
        {
            BundleObjectItem item;
            if (!_bundleObjectItems.TryGetValue(objName.ToLowerInvariant(), out item))
            {
                return null;
            }

            if (item.Type != type)
            {
                return null;
            }

            return item as BundleObjectItem<T>;
        }

        public void UnsubscribeLoadingScene(string objName, Action<GameObject> onLoaded, Action<string> onError = null)
        {
            UnsubscribeLoading<GameObject>(objName, Asset.Types.Scene, onLoaded, onError);
        }

        public void UnsubscribeLoadingGameObject(string objName, Action<GameObject> onLoaded, Action<string> onError = null)
        {
            UnsubscribeLoading<GameObject>(objName, Asset.Types.GameObject, onLoaded, onError);
        }

        public void UnsubscribeLoadingTexture(string objName, Action<Texture> onLoaded, Action<string> onError = null)
        {
            UnsubscribeLoading<Texture>(objName, Asset.Types.Texture, onLoaded, onError);
        }

        public void UnsubscribeLoadingSprite(string objName, Action<Sprite> onLoaded, Action<string> onError = null)
        {
            UnsubscribeLoading<Sprite>(objName, Asset.Types.Sprite, onLoaded, onError);
        }

        /// <summary>
        /// Removes callbacks added by GetOrWait. Unknown names are ignored, and a null delegate is
        /// not removed.
        /// </summary>
        public void UnsubscribeLoading<T>(string objName, Asset.Types type, Action<T> onLoaded, Action<string> onError = null) where T : UnityEngine.Object
        {
            var item = GetBundleItem<T>(objName, type);
            if (item == null)
            {
                return;
            }

            if (onLoaded != null)
            {
                item.OnLoaded -= onLoaded;
            }

            if (onError != null)
            {
                item.OnError -= onError;
            }
        }

        /// <summary>
        /// Queues every required bundle and records the ones actually queued in
        /// _processingBundlesList, the set BundlesLoadingFinished checks. Bundles already loaded,
        /// in disabled groups or without a locale match are left out of that set.
        /// </summary>
        private void StartLoadRequired()
        {
            if (DisableBundlesLoad)
            {
                return;
            }

            if (_manifest == null || _manifest.Bundles == null)
            {
                return;
            }

            _processingBundlesList = new List<BundleProcessingItem>();
            var required = LoadBundles(_manifest.RequiredBundles, _processingBundlesList);
            // Counts every required bundle found in the manifest, including ones that were not
            // queued.
            _totalObjects = required.Count;

            //fire event to start progress-screen
            if (_processingBundlesList.Any(b => !Caching.IsVersionCached(b.Url, b.FinalVersion)))
            {
                Dispatch(RequiredDownloadingStarted);
            }

            //shouldn't happen as Process-method has such destiny. rather a check of some kind of code-contract instead of code ;)
            foreach (var n in GetMissingBundles(_manifest.RequiredBundles, required))
            {
                Log.ErrorFormat("[BM]: Bundle name '{0}' which is required to preload is not found in bundles list", n);
            }
        }

        /// <summary>
        /// Runs after a successful required load. Its tracking list is discarded and
        /// _processingBundlesList is null by then, so the end of optional loading raises no event.
        /// </summary>
        private void StartLoadOptional()
        {
            if (!_initialized || _manifest == null || _manifest.OptionalBundles == null || _manifest.OptionalBundles.Count == 0)
            {
                return;
            }

            var optional = LoadBundles(_manifest.OptionalBundles, new List<BundleProcessingItem>());

            //shouldn't happen too (s.a.)
            foreach (var n in GetMissingBundles(_manifest.OptionalBundles, optional))
            {
                Log.ErrorFormat("[BM]: Bundle name '{0}' which is scheduled to preload is not found in bundles list", n);
            }
        }

        /// <summary>
        /// Called when the loop drains the queue or one frame after an empty queue. On failure the
        /// list is kept, so each later end of the loop raises the failure again.
        /// </summary>
        private void BundlesLoadingFinished()
        {
            if (_processingBundlesList == null)
            {
                return;
            }

            if (_processingBundlesList.Any(b => b.IsFailed()))
            {
                Dispatch(RequiredLoaded, new WebException("Cannot load required bundles"));
                return;
            }

            _processingBundlesList = null;

            Dispatch(RequiredLoaded);

            StartLoadOptional();
        }

        /// <summary>
        /// Manifest names that matched no bundle; Except also drops duplicate names.
        /// </summary>
        private static IEnumerable<string> GetMissingBundles(IEnumerable<string> original, IEnumerable<Bundle> processingItems)
        {
            return original.Except(processingItems.Select(b => b.Name));
        }

        private IEnumerator FinishLoadingEmptyList()
        {
            //empty 1s leaves black screens for some reasons. That's why fast-callback (which is, frankly what the codeFlow wants) will corrupt the interfaces for the main-menu.
            //extended this code for 1 frame to wait until it fully assembled since the same frame as this code gets executed
            yield return null;

            BundlesLoadingFinished();
        }

        /// <summary>
        /// Walks the names from last to first, and returns every bundle found by exact name whether
        /// or not it was queued. If nothing was queued, completion is reported one frame later
        /// instead of by the loop.
        /// </summary>
        private List<Bundle> LoadBundles(List<string> bundles, List<BundleProcessingItem> loading)
        {
            bool hasLoadingBundles = false;
            var list = new List<Bundle>(); //allocation

            for (var i = bundles.Count - 1; i >= 0; i--)
            {
                string bundleName = bundles[i];
                var bundle = _manifest.Bundles.Find(b => b.Name == bundleName);

                if (bundle == null)
                {
                    continue;
                }

                BundleProcessingItem processing;
                if (TryEnqueueBundleLoading(bundle, false, out processing))
                {
                    hasLoadingBundles = true;
                    loading.Add(processing);
                }

                list.Add(bundle);

            }

            if (hasLoadingBundles)
            {
                StartBundleLoading(); //we should wait for the first bundle to complete when we load only dependencies
            }
            else
            {
                StartCoroutine(FinishLoadingEmptyList());
            }

            return list;
        }

        /// <summary>
        /// The reference lets Process unpack the bundle even outside the required list.
        /// TryEnqueueBundleLoading returns false for a bundle already in _loadedBundles, so that
        /// case is logged.
        /// </summary>
        private void EnqueueBundleItem(BundleObjectItem bundleItem, bool rise)
        {
            BundleProcessingItem item;
            if (TryEnqueueBundleLoading(bundleItem.Bundle, rise, out item))
            {
                item.AddReference(bundleItem);
                StartBundleLoading();
                return;
            }

            Log.ErrorFormat("[BM]: Failed to enqueue bundle: {0}", bundleItem.Bundle.Name);
        }

        /// <summary>
        /// True, with the item, when the bundle is being processed, already queued or newly queued.
        /// False when loading is disabled, its group is disabled, its locale is missing, or it
        /// already finished (processing then still holds the finished item).
        /// </summary>
        private bool TryEnqueueBundleLoading(Bundle bundle, bool risePriority, out BundleProcessingItem processing)
        {
            processing = null;

            if (DisableBundlesLoad)
            {
                return false;
            }

            if (Processing != null && Processing.Bundle == bundle)
            {
                processing = Processing;
                return true;
            }

            if (_preloadDisabledGroups.Contains((int)bundle.Group))
            {
                return false;
            }

            // test if already loaded
            processing = _loadedBundles.Find(i => i.Bundle == bundle);
            if (processing != null)
            {
                return false;
            }

            //test if currently loading
            int loadingIndex = _loadingBundles.FindIndex(i => i.Bundle == bundle);
            if (loadingIndex != -1)
            {
                processing = _loadingBundles[loadingIndex];
                // Raising priority only reorders an entry that is not already last.
                if (loadingIndex != _loadingBundles.Count - 1)
                {
                    if (risePriority)
                    {
                        _loadingBundles.RemoveAt(loadingIndex);
                        _loadingBundles.Add(processing);
                    }
                }

                return true;
            }

            if (bundle.IsLocalized && !bundle.LocaleExists(_localePrefix))
            {
                return false;
            }

            processing = new BundleProcessingItem(_manifest, bundle, _localePrefix);
            _loadingBundles.Add(processing);

            // The bundle is queued before its parents are visited, so a parent cycle finds it
            // queued and stops. Parents are appended after it, which makes them win ties in
            // GetNextBundleToProcess when their priority is equal.
            if (bundle.ParentBundles != null && bundle.ParentBundles.Count > 0)
            {
                foreach (var depBName in bundle.ParentBundles) //legacy interior-foreach-allocations
                {
                    var depB = _manifest.Bundles.Find(b => b.Name == depBName);
                    if (depB == null)
                    {
                        continue;
                    }

                    BundleProcessingItem depBProcessing;
                    TryEnqueueBundleLoading(depB, true, out depBProcessing);
                }
            }

            return true;
        }

        /// <summary>
        /// Starts the loop only when none is running; bundles queued meanwhile are picked up by the
        /// running loop.
        /// </summary>
        private void StartBundleLoading()
        {
            if (DisableBundlesLoad)
            {
                return;
            }

            if (_loading)
            {
                return;
            }

            _loading = true;
            StartCoroutine(ProcessBundleLoading());
        }

        /// <summary>
        /// Handles one bundle per iteration until the queue is empty. A bundle of a disabled group
        /// is dropped and lowers _totalObjects. After a failure the next try waits 3 s times the
        /// attempts so far, so 2 failures mean 6 s. A success goes through Process and
        /// ResolveDependecies; an error goes through ProcessError.
        /// </summary>
        private IEnumerator ProcessBundleLoading()
        {
            while (_loadingBundles.Count > 0)
            {
                var stopWatch = Stopwatch.StartNew();

                Processing = GetNextBundleToProcess();

                if (_preloadDisabledGroups.Contains((int)Processing.Bundle.Group))
                {
                    _totalObjects--;
                }
                else
                {
                    CurrentLoadingBundle = Processing.Url;

                    //We should wait some time before second attempt comparing to first. Where 3 - number of seconds for retry
                    if (Processing.Attempts > 0)
                    {
                        yield return new WaitForSeconds(LoadingAttemptsBeforePostpone * Processing.Attempts);
                    }

                    //Loading
                    _errorForDisposedWWW = null;
                    _currentWWW = WWW.LoadFromCacheOrDownload(Processing.Url, Processing.FinalVersion);
                    var progressUpdater = ProgressUpdater(_currentWWW);
                    StartCoroutine(progressUpdater);
                    yield return _currentWWW;

                    StopCoroutine(progressUpdater);

                    var errorForDisposed = _errorForDisposedWWW;
                    _errorForDisposedWWW = null;
                    if (!string.IsNullOrEmpty(errorForDisposed) || !string.IsNullOrEmpty(_currentWWW.error))
                    {
                        ProcessError(_currentWWW, errorForDisposed);
                    }
                    else
                    {
                        var assetBundle = _currentWWW.assetBundle;
                        int loadedObjectsCount;
                        var bundleObjectsLoaded = Process(Processing, assetBundle, out loadedObjectsCount);

                        if (!bundleObjectsLoaded)
                        {
                            Log.InfoFormat("[BM]: Caching Bundle '{0}' (v{1}) was cancelled. Loading time {2} ms,  {3}", Processing.FinalName, Processing.FinalVersion, stopWatch.ElapsedMilliseconds, Processing.Url);
                        }
                        else
                        {
                            Log.InfoFormat("[BM]: Bundle '{0}' (v{1}) loaded: {2} ms, {3} objects, {4}", Processing.FinalName, Processing.FinalVersion, stopWatch.ElapsedMilliseconds, loadedObjectsCount, Processing.Url);
                        }

                        _loadingBundles.Remove(Processing);
                        _loadedBundles.Add(Processing);
                        ResolveDependecies();
                    }

                    CurrentLoadingBundle = null;

                    _currentWWW.Dispose();
                    _currentWWW = null;

                    // One frame passes before the callbacks, and they run for the bundle whatever
                    // the outcome, including a requeued failure.
                    yield return null;

                    if (!_initialized)
                    {
                        yield break;
                    }

                    var processed = Processing;
                    Processing = null;

                    processed.TryRaiseReferencesCallbacks();
                }
            }

            _loading = false;
            BundlesLoadingFinished();
        }

        /// <summary>
        /// Prefers the last queued bundle already in the Unity cache, since it needs no network.
        /// Otherwise it takes the highest Priority, and later entries win ties: priorities [2, 5,
        /// 5] give index 2. The chosen entry is removed from the queue.
        /// </summary>
        private BundleProcessingItem GetNextBundleToProcess()
        {
            int index = _loadingBundles.FindLastIndex(b => Caching.IsVersionCached(b.Url, b.FinalVersion));
            if (index < 0)
            {
                index = 0;
                for (int i = 0; i < _loadingBundles.Count; i++)
                {
                    var processing = _loadingBundles[i];
                    if (_loadingBundles[index].Bundle.Priority <= processing.Bundle.Priority)
                    {
                        index = i;
                    }
                }
            }

            var result = _loadingBundles[index];
            _loadingBundles.RemoveAt(index);
            return result;
        }

        /// <summary>
        /// Counts the failure and then either retries within the current round (appended at the
        /// end), sends the bundle to the next round (inserted at index 0), or fails it. After
        /// failures 1 and 3 it moves to the next round, after 2, 4 and 5 it retries, and the 6th
        /// failure is final.
        /// </summary>
        private void ProcessError(WWW www, string errorMessage = null)
        {
            Processing.Attempts++;

            string msg = !string.IsNullOrEmpty(errorMessage) ? errorMessage : www.error;
            if (CanRetryProcessingItem(Processing))
            {
                //if successfull then it is ok. The item will be loaded later.
                Log.WarnFormat("[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded. Start attempt #{3}.\n{4}.",
                               Processing.FinalName, Processing.FinalVersion, Processing.Url, Processing.Attempts + 1, msg);
                _loadingBundles.Add(Processing);
            }
            else if (CanAddToNextRoundProcessingItem(Processing))
            {
                //if successfull then something strange is going on. Because nothing was loaded and the item has lowest priority.
                Log.ErrorFormat("[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded. Set lowest priority.\n{3}",
                                Processing.FinalName, Processing.FinalVersion, Processing.Url, msg);
                _loadingBundles.Insert(0, Processing);
            }
            else
            {
                Log.WarnFormat("[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded with {3} attempts. Set flag to Failed. {4}",
                               Processing.FinalName, Processing.FinalVersion, Processing.Url, Processing.Attempts, msg);
                MarkAsError(Processing);
            }
        }

        /// <summary>
        /// Fails the bundle and its direct children only, that is bundles naming it as a parent,
        /// compared ignoring case. Waiting children lose their cached AssetBundle; queued children
        /// are taken off the queue. Both have their items flagged and their callbacks raised. The
        /// failed bundle's own callbacks are raised later by the loop.
        /// </summary>
        private void MarkAsError(BundleProcessingItem failedItem)
        {
            failedItem.SetFailed();

            _loadedBundles.Add(failedItem);

            //raise errors
            foreach (var item in _bundleObjectItems.Values.Where(i => i.Bundle == failedItem.Bundle))
            {
                item.IsError = true;
            }

            //mark waited as error

            //getting dependent items
            foreach (var currentWaiting in _loadedBundles.Where(p => p.IsWaitng()))
            {
                if (currentWaiting.Bundle.ParentBundles == null)
                {
                    //dependencies exist only in waiting status
                    continue;
                }

                if (!currentWaiting.Bundle.ParentBundles.Exists(n => string.Compare(failedItem.Bundle.Name, n, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    continue;
                }

                //now raise their onError-methods
                foreach (var item in _bundleObjectItems.Values.Where(i => i.Bundle == currentWaiting.Bundle))
                {
                    item.IsError = true;
                }

                AssetBundle waitingAssetBundle;
                if (_cachedAssetBundles.TryGetValue(currentWaiting, out waitingAssetBundle))
                {
                    _cachedAssetBundles.Remove(currentWaiting);
                    waitingAssetBundle.Unload(true);
                }

                currentWaiting.SetFailed();
                currentWaiting.TryRaiseReferencesCallbacks();
            }

            //remove dependent from loading
            for (int i = _loadingBundles.Count - 1; i >= 0; i--)
            {
                var loading = _loadingBundles[i];
                if (loading.Bundle.ParentBundles == null)
                {
                    continue;
                }

                if (!loading.Bundle.ParentBundles.Exists(n => string.Compare(failedItem.Bundle.Name, n, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    continue;
                }

                //now raise their onError-methods
                foreach (var item in _bundleObjectItems.Values.Where(o => o.Bundle == loading.Bundle))
                {
                    item.IsError = true;
                }

                _loadingBundles.RemoveAt(i);
                _loadedBundles.Add(loading);

                loading.SetFailed();
                loading.TryRaiseReferencesCallbacks();
            }
        }

        /// <summary>
        /// Returns true when the objects were unpacked. If parents are still queued, or no
        /// reference wants the bundle (unless ignoreReferences), the AssetBundle is cached and
        /// false is returned. count includes scenes and assets that failed to load. The container
        /// is then unloaded with Unload(false), keeping the objects, unless it holds a scene or any
        /// bundle names it as a parent.
        /// </summary>
        private bool Process(BundleProcessingItem processing, AssetBundle assetBundle, out int count, bool ignoreReferences = false)
        {
            count = 0;

            if (HasPendingDependencies(processing))
            {
                processing.SetWaitng();
            }
            else if (!processing.IsLoaded())
            {
                processing.SetLoaded();
            }

            if (processing.IsWaitng() || (!ignoreReferences && !processing.GetHasActiveReferences()))
            {
                _cachedAssetBundles[processing] = assetBundle;
                return false;
            }

            bool hasScene = false;
            foreach (var asset in processing.Bundle.Assets)
            {
                BundleObjectItem item;
                if (!_bundleObjectItems.TryGetValue(asset.Name, out item) || item == null)
                {
                    continue;
                }

                count++;
                if (asset.Type == Asset.Types.Scene)
                {
                    hasScene = true;
                    continue;
                }

                Type type = asset.Type.ToType();

                UnityEngine.Object loadedObject = assetBundle.LoadAsset(asset.Name.ToLowerInvariant(), type);

                if (!loadedObject)
                {
                    Log.ErrorFormat("[BM]: Failed to load asset '{0}' in bundle '{1}' (v{2}) for type '{3}'", asset.Name, processing.Bundle.Name, processing.Bundle.Version, type);
                    continue;
                }

                item.SetLoadedAsset(loadedObject);
            }

            if (_manifest.Bundles.All(b => b.ParentBundles == null || b.ParentBundles.IndexOf(processing.Bundle.Name) < 0) && !hasScene)
            {
                assetBundle.Unload(false);
            }
            else
            {
                _assetBundlesForUnload.Add(assetBundle);
            }

            return true;
        }

        /// <summary>
        /// True when any parent name exactly matches a bundle still in the download queue. Parents
        /// that finished, failed or were never queued do not count.
        /// </summary>
        private bool HasPendingDependencies(BundleProcessingItem processedItem)
        {
            var parentsNames = processedItem.Bundle.ParentBundles;
            if (parentsNames == null || parentsNames.Count == 0 || _loadingBundles.Count == 0)
            {
                return false;
            }

            return parentsNames.Any(d => _loadingBundles.Find(lb => lb.Bundle.Name == d) != null);
        }

        /// <summary>
        /// After each successful download, each waiting bundle whose parents have left the queue is
        /// unpacked from its cached AssetBundle. Callbacks fire only if Process unpacked it;
        /// otherwise it stays cached for GetLoadedObject.
        /// </summary>
        private void ResolveDependecies()
        {
            foreach (var item in _loadedBundles.Where(b => b.IsWaitng()))
            {
                if (HasPendingDependencies(item))
                {
                    continue;
                }

                item.SetLoaded();

                int loadedObjectsCount;
                if (Process(item, _cachedAssetBundles[item], out loadedObjectsCount))
                {
                    item.TryRaiseReferencesCallbacks();
                }
            }
        }

        /// <summary>
        /// Updates the progress properties once per frame until the download ends. With 1 bundle
        /// finished, the download at 0.5 and 3 in total, Progress becomes 0.5. On an error it
        /// records the message, disposes the request and stops.
        /// </summary>
        private IEnumerator ProgressUpdater(WWW www)
        {
            while (!www.isDone)
            {
                CurrentProgress = (int)(www.progress * 100);

                var error = www.error;

                if (_totalObjects != 0) // waiting for some objects?
                {
                    var progress = (_loadedBundles.Count + www.progress) / _totalObjects;
                    if (RequiredLoaded != null && progress > Progress)
                    {
                        Progress = progress;
                        StaticEvent.DispatchEnqueue(_currentEvent);
                    }
                }

                if (!string.IsNullOrEmpty(error))
                {
                    _errorForDisposedWWW = error;
                    www.Dispose();
                    yield break;
                }

                yield return null;
            }
        }

        //legacy a litle bit
        private bool CanRetryProcessingItem(BundleProcessingItem item)
        {
            // True when the next attempt stays in the same round: after 2 failures both counts
            // fall in round 2, so the bundle is retried.
            return GetProcessingItemRound(item.Attempts) == GetProcessingItemRound(item.Attempts + 1);
        }

        //legacy a litle bit
        private bool CanAddToNextRoundProcessingItem(BundleProcessingItem item)
        {
            // Allows the next round while the current round is below 3; after 6 failures the round
            // is 3 and the bundle fails.
            return GetProcessingItemRound(item.Attempts) < MaxLoadAttemptsRounds;
        }

        /// <summary>
        /// Round k holds k attempts, so 0 attempts give round 0, 1 gives 1, 2–3 give 2, 4–6 give 3
        /// and 7–10 give 4. With 4, the loop subtracts 1, 2 and 3 and stops at round 3.
        /// </summary>
        private int GetProcessingItemRound(int totalAttempts)
        {
            int roundAmount = 1;
            int attemptsAmount = roundAmount;
            while (totalAttempts > 0)
            {
                totalAttempts -= attemptsAmount;
                roundAmount++;
                attemptsAmount = roundAmount;
            }

            roundAmount -= 1;
            return roundAmount;
        }

        #endregion
    }
}
