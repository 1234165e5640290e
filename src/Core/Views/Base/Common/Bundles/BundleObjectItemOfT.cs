/*
 * Typed item that keeps the Unity object loaded from the bundle and notifies OnLoaded subscribers
 * once. SetLoadedAsset casts the incoming object to T. A failed cast stores null, which leaves
 * IsLoaded false. RaiseEvents first runs the base error callbacks, then the loaded callbacks, then
 * drops all OnLoaded subscribers.
 */
using System;

using Assets.Core.Model.Gameplay.Login.Bundles;

using Object = UnityEngine.Object;

namespace Assets.Core.Views.Base.Common.Bundles
{
    /// <summary>
    /// Представляет загружаемый объект внутри бандла.
    /// </summary>
    public class BundleObjectItem<T> : BundleObjectItem where T : Object
    {
        #region Fields

        private T _loadedObject;
        #endregion
        public BundleObjectItem(Asset info, Bundle bundle)
            : base(info, bundle) { }

        #region Events

        public event Action<T> OnLoaded;

        #endregion

        #region Public Properties

        /// <summary>
        /// Загруженный объект
        /// </summary>
        public T LoadedObject
        {
            get { return _loadedObject; }
            set
            {
                _loadedObject = value;
                // Uses Unity's implicit Object-to-bool conversion, so null or destroyed objects
                // give false.
                IsLoaded = _loadedObject;
            }
        }

        public override bool IsLoaded { get; protected set; }

        public override bool HasSubscribers
        {
            get { return base.HasSubscribers || OnLoaded != null; }
        }

        #endregion

        #region Public

        protected void RaiseOnLoaded()
        {
            // Scene items have no stored object. They are marked loaded here, and their
            // subscribers receive null. For other types the callback runs only when an object is
            // present, but subscribers are cleared either way.
            if (LoadedObject != null || Type == Asset.Types.Scene)
            {
                if (Type == Asset.Types.Scene)
                {
                    IsLoaded = true;
                }
                if (OnLoaded != null)
                {
                    OnLoaded(LoadedObject);
                }
            }

            OnLoaded = null;
        }

        /// <summary>
        /// сбрасывает все подписки на события
        /// </summary>
        public override void RaiseEvents()
        {
            base.RaiseEvents();
            RaiseOnLoaded();
        }

        public override void UnloadObject()
        {
            if (LoadedObject)
            {
                // Passing true to DestroyImmediate allows destroying the asset itself, not just a
                // scene instance of it.
                Object.DestroyImmediate(LoadedObject, true);
            }
        }

        public override void SetLoadedAsset(Object obj)
        {
            LoadedObject = obj as T;
        }

        #endregion
    }
}
