/*
 * Shows a texture chosen from several RemoteTextureItem values on the UITexture of this
 * GameObject. An item that already holds LocalTexture is displayed at once. Otherwise
 * CheckInBundles first asks AppView.Bundles for a cached texture, and if none is cached it starts
 * a download with OnTextureDownloaded as the callback. _downloading records a pending wait:
 * OnDisable unsubscribes the callback while the wait is pending, and OnEnabled restarts the
 * lookup. OnLoaded then hides Loader, assigns the texture and resizes the widget to the item's
 * Size.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Bindings.UI;
using Assets.Mobile.Views.NGUI.Extensions.UI;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    public class RemoteMultiTextureBinding : MultiValueBinding<RemoteMultiTextureBinding.RemoteTextureItem>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GameObject Loader;

        private UITexture _target;
        private RemoteTextureItem _currentValue;

        /// <summary>
        /// True between asking the bundles for a texture and that texture being found or delivered;
        /// it lets a disable and re-enable in between resume the load.
        /// </summary>
        private bool _downloading = false;

        protected override void OnAwake()
        {
            _target = GetComponent<UITexture>();
            base.OnAwake();
        }

        protected override void SetNewValue(RemoteTextureItem value)
        {
            if (value == null) return;
            _currentValue = value;

            if (value.LocalTexture)
            {
                OnLoaded();
                return;
            }

            CheckInBundles();
        }

        protected override void OnEnabled()
        {
            if (_downloading)
                CheckInBundles();
        }

        protected void OnDisable()
        {
            if (_downloading)
                AppView.Bundles.UnsubscribeLoadingTexture(_currentValue.BundleObjectName, OnTextureDownloaded);
        }

        private void CheckInBundles()
        {
            // A texture already in the bundles is shown without starting a download.
            if (CheckIfLoadedFromBundle()) return;

            var texName = _currentValue.BundleObjectName;
            if (string.IsNullOrEmpty(texName))
            {
                Log.Error("RemoteMultiTextureBinding cannot load remote texture, names are empty!", null, gameObject);
            }
            else if (AppView.Bundles.CanGetBundleForTexture2D(texName))
            {
                _downloading = true;
				// The second argument is true and OnTextureDownloaded is the callback; a non-null
				// result means the texture was already available.
				var cachedTex = AppView.Bundles.GetOrWaitTexture(texName, true, OnTextureDownloaded);

                if (cachedTex == null)
                {
                    Log.InfoFormat("RemoteMultiTextureBinding starting loading bundle for object '{0}'", texName);
                }
                else
                {
                    Log.Warn("RemoteMultiTextureBinding Texture2D was loaded already but has tried to be downloaded");
                }
            }
            else
            {
                Log.ErrorFormat("RemoteMultiTextureBinding Couldn't get '{0}' Texture2D from bundle", texName);
            }
        }

        private bool CheckIfLoadedFromBundle()
        {
            // Cleared first, so a texture that is found ends any pending state, and a miss leaves
            // it false until CheckInBundles sets it again.
            _downloading = false;
            var tex = AppView.Bundles.GetTexture(_currentValue.BundleObjectName);

            if (!tex) return false;

            // Stores the bundle texture on the item, so a later SetNewValue with this same item
            // takes the LocalTexture path and skips the bundle lookup.
            _currentValue.LocalTexture = (tex as Texture2D);
            OnLoaded();
            return true;
        }

        private void OnTextureDownloaded(Texture tex)
        {
			_downloading = false;
            if (_currentValue == null) return;
            // The callback's texture argument is not used; the texture is read back from the
            // bundles by the current item's name.
            CheckIfLoadedFromBundle();
        }

        private void OnLoaded()
        {
            _downloading = false;
            if (_currentValue == null || _target == null) return;
            if (Loader != null) Loader.SetActive(false);

            _target.mainTexture = _currentValue.LocalTexture;

            // Size is truncated to ints, so (127.9, 64) becomes 127 by 64.
            var defW = (int) _currentValue.Size.x;
            var defH = (int) _currentValue.Size.y;

            // A Size of (0,0) keeps the widget's current dimensions and only swaps the texture.
            if (defW == 0 && defH == 0) return;

            _target.SetDimensions(defW, defH);

            if (_target.isAnchored)
                _target.ResetAndUpdateAnchors();
        }

        [Serializable]
        public class RemoteTextureItem
        {
            public Texture2D LocalTexture;
            public string BundleObjectName;
            public Vector2 Size;
        }
    }
}
