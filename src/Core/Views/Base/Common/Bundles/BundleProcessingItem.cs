/*
 * Tracks the download of one bundle. It derives the final file name, version and URL, keeps a
 * four-state status and holds the object items waiting on this bundle. The status starts as
 * Loading. SetWaitng requires Loading, and SetLoaded and SetFailed require Loading or Waiting. Any
 * other transition is logged and ignored, so Loaded and Failed are final. Once the bundle is
 * finished, TryRaiseReferencesCallbacks lets each referenced item fire its own events and then
 * forgets them all. GetHasActiveReferences reports whether any attached item still has
 * subscribers.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Login.Bundles;

namespace Assets.Core.Views.Base.Common.Bundles
{
    /// <summary>
    /// Представляет загружаемый бандл
    /// </summary>
    public class BundleProcessingItem
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Public Properties

        public Bundle Bundle { get; private set; }

        public int FinalVersion { get; private set; }

        public string FinalName { get; private set; }

        public string Url { get; private set; }

        public int Attempts;

        #endregion

        #region State

        private enum State
        {
            Loading,
            Waiting,
            Loaded,
            Failed
        }

        /// <summary>
        /// Current download status, changed only through the Set methods below, which check the
        /// allowed transitions.
        /// </summary>
        private State _state;

        #region State Public

        public bool IsLoading()
        {
            return _state == State.Loading;
        }

        public bool IsWaitng()
        {
            return _state == State.Waiting;
        }

        public bool IsLoaded()
        {
            return _state == State.Loaded;
        }

        public bool IsFailed()
        {
            return _state == State.Failed;
        }

        public void SetWaitng()
        {
            if (_state != State.Loading)
            {
                Log.ErrorFormat("Processing item: invalid item state {0}, SetWaitng() expected Loading", _state);
                return;
            }

            _state = State.Waiting;
        }

        public void SetLoaded()
        {
            if (_state != State.Loading && _state != State.Waiting)
            {
                Log.ErrorFormat("Processing item: invalid item state {0}, SetLoaded() expected Loading or Waiting", _state);
                return;
            }

            _state = State.Loaded;
        }

        public void SetFailed()
        {
            if (_state != State.Loading && _state != State.Waiting)
            {
                Log.ErrorFormat("Processing item: invalid item state {0}, SetFailed() expected Loading or Waiting", _state);
                return;
            }

            _state = State.Failed;
        }

        #endregion

        #endregion

        /// <summary>
        /// Ссылки на объекты внутри загружаемого бандла
        /// </summary>
        private readonly HashSet<BundleObjectItem> _references = new HashSet<BundleObjectItem>();

        /// <summary>
        /// Without a locale, the bundle's own name and version are used. With a locale, the
        /// bundle's locale list is searched case-insensitively, and a match replaces both. Example:
        /// bundle "ui" version 3, localePrefix "EN", a locale entry "en" at version 5, and
        /// UrlSuffix "hd" give BundlesUrl/5/ui_en.hd.unity3d.
        /// </summary>
        public BundleProcessingItem(Manifest manifest, Bundle bundle, string localePrefix)
        {
            Bundle = bundle;
            FinalVersion = bundle.Version;
            FinalName = bundle.Name;
            _state = State.Loading;

            if (!string.IsNullOrEmpty(localePrefix) && Bundle.Locales != null && Bundle.Locales.Count > 0)
            {
                int index = Bundle.Locales.FindIndex(item => string.Equals(localePrefix, item.Locale, System.StringComparison.OrdinalIgnoreCase));
                // A non-empty prefix that the bundle's locale list lacks is an error, not a
                // fallback to the unlocalized bundle.
                if (index == -1)
                {
                    throw new System.ArgumentException("localePrefix");
                }

                LocaleInfo localeInfo = Bundle.Locales[index];
                FinalVersion = localeInfo.Version;
                // The name takes the casing of the locale entry, not of localePrefix.
                FinalName = string.Format("{0}_{1}", bundle.Name, localeInfo.Locale); ;
            }

            string urlSuffix = manifest.UrlSuffix;
            string fileName = FinalName + "." + urlSuffix + ".unity3d";

            Url = manifest.BundlesUrl + "/" + FinalVersion + "/" + fileName;
        }

        #region Ссылки на объекты


        /// <summary>
        /// Прикрепляет объект к этому бандлу
        /// </summary>
        public void AddReference(BundleObjectItem item)
        {
            // Because this is a HashSet, attaching the same item twice keeps a single entry.
            _references.Add(item);
        }

        /// <summary>
        /// Удаляет объект из содержимого этого бандла
        /// </summary>
        public void RemoveReference(BundleObjectItem item)
        {
            _references.Remove(item);
        }

        /// <summary>
        /// Есть ли подписчики на объекты внутри этого бандла
        /// </summary>
        public bool GetHasActiveReferences()
        {
            // Returns on the first item with subscribers; an empty set gives false.
            foreach (var obj in _references)
            {
                if (obj.HasSubscribers)
                {
                    return true;
                }
            }

            return false;
        }

        public void TryRaiseReferencesCallbacks()
        {
            // Only a Loaded or Failed bundle releases its items, so calling this while loading is
            // a harmless no-op.
            if (IsWaitng() || IsLoading())
            {
                return;
            }

            foreach (var obj in _references)
            {
                // No outcome is passed in. Each item fires error or loaded callbacks from its own
                // IsError flag and loaded object.
                obj.RaiseEvents();
            }
            // Clearing ensures each attached item is raised once per attachment.
            _references.Clear();
        }

        #endregion
        #region Public

        public override string ToString()
        {
            return Bundle.ToString();
        }

        #endregion
    }
}
