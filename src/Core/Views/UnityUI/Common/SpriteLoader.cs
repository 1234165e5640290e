/*
 * Loads the sprite named SpriteName through AppView.Bundles and puts it on the optional Image and
 * SpriteRenderer, showing Stub until then. The sprite is either returned at once or delivered
 * later to OnLoaded. While waiting, _waitingBundleObject holds the name, which makes IsLoading
 * true.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common
{
    public class SpriteLoader : MonoBehaviour
    {
        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public string SpriteName;
        public Sprite LoadedSprite { get; private set; }

        public SpriteRenderer SpriteRenderer;
        public Image Image;

        /// <summary>
        /// Holds a LifecycleSteps value as an int. Enabled loads in OnEnable; StartLate and Awake
        /// both load in Start.
        /// </summary>
        [EnumForInteger("LifecycleSteps")]
        public int LoadOn = (int) LifecycleSteps.Enabled;

        public bool RiseLoadPriority;
        public bool DestroyStubAfterLoad;
        public GameObject Stub;

        private string _waitingBundleObject;

        public bool IsLoading
        {
            get { return !string.IsNullOrEmpty(_waitingBundleObject); }
        }

        protected void Awake()
        {
            // The stub is shown before any load starts; only DestroyStubAfterLoad removes it
            // afterwards.
            SetStub();
        }

        protected void OnEnable()
        {
            // Re-requests a load left pending by OnDisable. If LoadOn is Enabled, Load then
            // replaces it, because TryLoadBundle drops the previous subscription.
            if (!string.IsNullOrEmpty(_waitingBundleObject))
            {
                TryLoadBundle(_waitingBundleObject);
            }
            if (LoadOn == (int) LifecycleSteps.Enabled)
            {
                Load();
            }
        }

        protected void Start()
        {
            if (LoadOn == (int) LifecycleSteps.StartLate || LoadOn == (int) LifecycleSteps.Awake)
            {
                Load();
            }
        }

        protected void OnDisable()
        {
            // Leaves _waitingBundleObject set after unsubscribing. When Bundles is null, the
            // unsubscribe is skipped.
            StopWaitForLoad();
        }

        public void Load()
        {
            TryLoadBundle(SpriteName);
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
            // Only one request is pending at a time: the earlier subscription is dropped before a
            // new one is made.
            if (IsLoading)
            {
                AppView.Bundles.UnsubscribeLoadingSprite(_waitingBundleObject, OnLoaded);
                _waitingBundleObject = null;
            }
            // An empty name, or a name with no bundle, logs an error and returns with nothing
            // pending, so IsLoading is false.
            if (string.IsNullOrEmpty(bundleName))
            {
                Log.Error("ModuleLoader: Cannot load bundle for empty BundleObjectName", null, gameObject);
                return;
            }
            if (!AppView.Bundles.CanGetBundleForSprite(bundleName))
            {
                Log.Error(String.Format("ModuleLoader: Bundle for object {0} does not exist", bundleName), null,
                    gameObject);
                return;
            }
            // Returns the sprite now, which OnLoaded handles at once, or returns null. In the null
            // case the name is kept so StopWaitForLoad and later requests can unsubscribe
            // OnLoaded.
            var sprite = AppView.Bundles.GetOrWaitSprite(bundleName, RiseLoadPriority, OnLoaded);
            if (sprite != null)
            {
                OnLoaded(sprite);
            }
            else
            {
                _waitingBundleObject = bundleName;
            }
        }

        private void OnLoaded(Sprite spr)
        {
            // Clearing the name ends IsLoading before the targets are updated; each target is set
            // only if it is assigned.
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
            if (!DestroyStubAfterLoad)
            {
                return;
            }
            Destroy(Stub);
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
