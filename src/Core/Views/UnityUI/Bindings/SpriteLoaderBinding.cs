/*
 * Shows a sprite named by the bound text value, loading it through AppView.Bundles and assigning
 * it to an Image, a SpriteRenderer or both. Each new value goes to TryLoadBundle, which either
 * applies a sprite that is available at once or keeps the name in _waitingBundleObject while a
 * load callback is subscribed. Disabling drops the subscription but keeps the name, so enabling
 * again restarts the same load. A stub object is activated in Awake and can be destroyed once a
 * sprite arrives.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings
{
    public class SpriteLoaderBinding : TextBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SpriteRenderer SpriteRenderer;
        public Image Image;
        public bool RiseLoadPriority;
        public bool DestroyStubAfterLoad;

        public GameObject Stub;

        /// <summary>
        /// Non-empty while a load callback is subscribed, and also after OnDisable, until the load
        /// is resumed.
        /// </summary>
        private string _waitingBundleObject;
        public bool IsLoading
        {
            get { return !string.IsNullOrEmpty(_waitingBundleObject); }
        }

        public Sprite LoadedSprite { get; private set; }

        protected override void OnAwake()
        {
            SetStub();
        }

        protected override void OnEnabled()
        {
            // Resumes a load that was interrupted by disabling; TryLoadBundle cancels the old
            // subscription before subscribing again.
            if (!string.IsNullOrEmpty(_waitingBundleObject))
            {
                TryLoadBundle(_waitingBundleObject);
            }
        }

        protected void OnDisable()
        {
            StopWaitForLoad();
        }

        protected override void ApplyNewValue(string newValue)
        {
            TryLoadBundle(newValue);
        }

        private void StopWaitForLoad()
        {
            if (IsLoading && AppView.Bundles != null)
            {
                AppView.Bundles.UnsubscribeLoadingSprite(_waitingBundleObject, OnLoaded);
            }
        }

        protected void TryLoadBundle(string bundleName)
        {
            // Any pending load for the previous name is cancelled first, so only the latest value
            // can reach OnLoaded.
            if (IsLoading)
            {
                AppView.Bundles.UnsubscribeLoadingSprite(_waitingBundleObject, OnLoaded);
                _waitingBundleObject = null;
            }
            if (string.IsNullOrEmpty(bundleName))
            {
                Log.Error("ModuleLoader: Cannot load bundle for empty BundleObjectName", null, gameObject);
                return;
            }
            if (!AppView.Bundles.CanGetBundleForSprite(bundleName))
            {
                Log.Error(string.Format("ModuleLoader: Bundle for object {0} does not exist", bundleName), null, gameObject);
                return;
            }

            // A non-null result is applied at once. Otherwise OnLoaded is left to be called later,
            // and the name is kept so the wait can still be cancelled.
            var loaded = AppView.Bundles.GetOrWaitSprite(bundleName, RiseLoadPriority, OnLoaded);
            if (loaded)
            {
                OnLoaded(loaded);
            }
            else
            {
                _waitingBundleObject = bundleName;
            }
        }

        private void OnLoaded(Sprite spr)
        {
            // Clearing the name marks loading as finished before the sprite is applied.
            _waitingBundleObject = null;
            LoadedSprite = spr;

            if (Image)
            {
                Image.sprite = spr;
            }
            if (SpriteRenderer)
            {
                SpriteRenderer.sprite = spr;
            }

            // Without DestroyStubAfterLoad, the stub is left as it is after the sprite arrives.
            if (DestroyStubAfterLoad)
            {
                Destroy(Stub);
            }
        }

        private void SetStub()
        {
            if (!Stub)
            {
                return;
            }

            Stub.SetActive(true);
        }
    }
}
