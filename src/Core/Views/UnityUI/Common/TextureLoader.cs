/*
 * Shows a texture named by a bound string. Each new value is taken as a bundle object name and
 * requested from AppView.Bundles, which returns the texture at once or later calls OnLoaded. A
 * pending request's name is held in _waitingBundleObject, which also drives IsLoading. Disabling
 * unsubscribes but keeps that name, so OnEnabled requests it again. The Stub can be hidden or
 * destroyed once the texture arrives.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common
{
    public class TextureLoader : TextBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public RawImage Texture;
        public Texture DefaultTexture;
        public bool RiseLoadPriority;

        public bool DestroyStubAfterLoad;
        public bool DestroyTextureOnDisable;
        public GameObject Stub;

        private string _waitingBundleObject;

        public Texture LoadedTexture { get; private set; }

        public bool IsLoading { get { return !String.IsNullOrEmpty(_waitingBundleObject); } }

        protected override void OnEnabled()
        {
            // Runs before the retry so the default texture and stub show while the load is
            // pending.
            ResetTexture();
            if (!String.IsNullOrEmpty(_waitingBundleObject))
                TryLoadBundle(_waitingBundleObject);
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
                AppView.Bundles.UnsubscribeLoadingTexture(_waitingBundleObject, OnLoaded);
        }

        protected void TryLoadBundle(string bundleName)
        {
            // Unsubscribing from the earlier request before starting a new one means only the
            // latest name is waited on.
            if (IsLoading)
            {
                AppView.Bundles.UnsubscribeLoadingTexture(_waitingBundleObject, OnLoaded);
                _waitingBundleObject = null;
            }

            if (String.IsNullOrEmpty(bundleName))
            {
                Log.Error("ModuleLoader: Cannot load bundle for empty BundleObjectName", null, gameObject);
                return;
            }

            if (!AppView.Bundles.CanGetBundleForTexture2D(bundleName))
            {
                Log.Error(String.Format("ModuleLoader: Bundle for object {0} does not exist", bundleName), null, gameObject);
                return;
            }

            var texture =  AppView.Bundles.GetOrWaitTexture(bundleName, RiseLoadPriority, OnLoaded);
            // Only a missing texture leaves the name stored as pending.
            if (texture)
                OnLoaded(texture);
            else
                _waitingBundleObject = bundleName;
        }

        private void OnLoaded(Texture texture)
        {
            _waitingBundleObject = null;
            LoadedTexture = texture;
            if (Texture)
                Texture.texture = texture;
            if(Stub != null)
                Stub.SetActive(false);
            if(!DestroyStubAfterLoad)
                return;
            if (Stub != null)
                Destroy(Stub);
        }

        private void SetStub()
        {
            if (Stub == null)
                return;
            Stub.SetActive(true);
        }

        private void ResetTexture()
        {
            // The placeholder is restored only when this option is set and a load is still
            // pending.
            if (Texture != null && DestroyTextureOnDisable && !String.IsNullOrEmpty(_waitingBundleObject))
            {
                Texture.texture = DefaultTexture;
                SetStub();
            }
        }
    }
}
