/*
 * Holds one named asset inside a bundle: its asset type, its parent bundle, an error flag and a
 * one-shot error event. CreateBundleObjectItem chooses the typed subclass from the asset type.
 * GameObject and Scene assets both get a GameObject item, Texture and Sprite get their own, and
 * any other type yields null. RaiseEvents fires OnError only when IsError is set. It then drops
 * every subscriber and clears the flag, so a subscription fires at most once. Subclasses supply
 * the loading state, storing of the loaded asset and unloading.
 */
using System;

using Assets.Core.Model.Gameplay.Login.Bundles;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bundles
{
    /// <summary>
    /// Представляет загружаемый объект внутри бандла.
    /// </summary>
    public abstract class BundleObjectItem
    {
        #region Public Properties

        /// <summary>
        /// Тип
        /// </summary>
        public Asset.Types Type { get; private set; }

        /// <summary>
        /// Имя
        /// </summary>
        public string ObjectName { get; private set; }

        /// <summary>
        /// Родительский бандл
        /// </summary>
        public Bundle Bundle { get; private set; }

        /// <summary>
        /// Загружен ли ресурс
        /// </summary>
        public abstract bool IsLoaded { get; protected set; }

        /// <summary>
        /// Set from outside; RaiseOnError reads it and resets it to false after each raise.
        /// </summary>
        public bool IsError
        {
            get;
            set;
        }
        #endregion

        #region Events

        public event Action<string> OnError;

        #endregion
        #region Public

        /// <summary>
        /// True while anyone waits on this item; BundleProcessingItem uses it to decide whether the
        /// bundle still has active references.
        /// </summary>
        public virtual bool HasSubscribers
        {
            get { return OnError != null; }
        }

        /// <summary>
        /// The subscriber list and the flag are cleared even when nothing fired, so later
        /// subscribers never see an earlier error.
        /// </summary>
        protected void RaiseOnError()
        {
            if (IsError && OnError != null)
            {
                OnError(ObjectName);
            }
            OnError = null;

            IsError = false;
        }

        /// <summary>
        /// сбрасывает все подписки на события
        /// </summary>
        public virtual void RaiseEvents()
        {
            RaiseOnError();
        }


        #endregion
        protected BundleObjectItem(Asset info, Bundle bundle)
        {
            ObjectName = info.Name;
            Type = info.Type;
            Bundle = bundle;
        }

        /// <summary>
        /// Callers must handle null, which is returned for any asset type not listed in the switch.
        /// </summary>
        public static BundleObjectItem CreateBundleObjectItem(Bundle bundle, Asset asset)
        {
            switch (asset.Type)
            {
                case Asset.Types.GameObject:
                    return new BundleObjectItem<GameObject>(asset, bundle);
                case Asset.Types.Texture:
                    return new BundleObjectItem<Texture>(asset, bundle);
                case Asset.Types.Scene:
                    return new BundleObjectItem<GameObject>(asset, bundle);
                case Asset.Types.Sprite:
                    return new BundleObjectItem<Sprite>(asset, bundle);
                default:
                    return null;
            }
        }

        public abstract void UnloadObject();
        public abstract void SetLoadedAsset(UnityEngine.Object obj);
    }
}
