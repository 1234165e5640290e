/*
 * Instantiates serialized prefabs under Container one at a time, in queue order, as the camera's
 * edge nears the last instance created. Each LazyLoadItem may be gated by a bound property or
 * collection, and an item whose gate reads false when its turn comes is dropped without being
 * created. Update spaces the load checks with a frame counter, and it also runs once at start and
 * again after binding. RegisterPaths and Bind attach the gates of queued items, while Unbind
 * detaches the gates of both queued and loaded items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings
{
    public class LazyLoader : BaseBinding
    {
        public UUIDragCamera TargetCamera;
        public GameObject Container;
        public LazyLoadHelper.Direction Direction;
        public int MinFramesDelta = 1;
        public int PreDelayFrames;
        public float MinDistance;
        /// <summary>
        /// Items already instantiated, in creation order; the Instance of the last one is the edge
        /// reference.
        /// </summary>
        public List<LazyLoadItem> LoadedObjects;
        /// <summary>
        /// Queue of items not yet created, taken from the front.
        /// </summary>
        public List<LazyLoadItem> ObjectsToLoad;
        private int _framesToLoad;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One prefab to create, with an optional gate that reads a bound property or collection
        /// when CheckByBinding is set.
        /// </summary>
        [Serializable]
        public class LazyLoadItem
        {
            public GameObject ObjectToLoad;
            public bool CheckByBinding;
            public BindingPath Path;
            public BooleanBinding.CheckTypes CheckType;
            public double Reference;
            public bool DefaultValue;
            public bool Invert;

            /// <summary>
            /// Set when the prefab is instantiated; it is not serialized, so a reloaded item starts
            /// without one.
            /// </summary>
            [NonSerialized]
            public GameObject Instance;

            private Func<bool> _getter;
            private IContextCollection _collection;
            private Property _property;

            public bool Value
            {
                get
                {
                    // EmptyList reads true when the collection has items; other check types use
                    // the getter. An unbound item reads false either way, and Invert flips the
                    // result, so an unbound item with Invert reads true.
                    var result = CheckType == BooleanBinding.CheckTypes.EmptyList
                        ? _collection != null && _collection.Count > 0
                        : _getter != null && _getter();

                    return result ^ Invert;
                }
            }

            public Action<LazyLoadItem> OnChange;

            public void Bind(Property property)
            {
                _property = property;
                // Builds _getter through PropertiesHelper from CheckType, the property and
                // Reference.
                PropertiesHelper.UpdateSubscriber(out _getter, CheckType, _property, Reference, false);
            }

            public void Bind(IContextCollection collection)
            {
                _collection = collection;
            }

            /// <summary>
            /// Clears every link, so Value reads false (or true with Invert) until the item is
            /// bound again.
            /// </summary>
            public void Undind()
            {
                _getter = null;
                _collection = null;
                _property = null;
            }
        }

        protected override void OnStart()
        {
            if (TargetCamera == null)
            {
                TargetCamera = GetComponent<UUIDragCamera>();
            }

            _framesToLoad = PreDelayFrames;
            base.OnStart();

            // Runs a first check, or uses up one delay frame, without waiting for the next frame.
            Update();
        }

        protected void Update()
        {
            if (_framesToLoad > 0)
            {
                _framesToLoad--;
                return;
            }

            // Waits MinFramesDelta calls after any load attempt, including one that skipped every
            // item; otherwise it checks again on the next call.
            _framesToLoad = TryToLoad() ? MinFramesDelta : 0;
        }

        [ContextMenu("TryToLoad")]
        private bool TryToLoad()
        {
            if (TargetCamera == null)
            {
                return false;
            }

            if (!IsLoadNeeded())
            {
                return false;
            }

            LoadNextObject();
            return true;
        }

        protected virtual bool IsLoadNeeded()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return false;
            }

            // The last created instance is the edge reference, or Container while nothing has been
            // created; unlike the list binding, Direction does not change this choice.
            var lastObject = LoadedObjects != null && LoadedObjects.Count != 0
                ? LoadedObjects[LoadedObjects.Count - 1].Instance
                : Container;

            return LazyLoadHelper.IsCloseToEdge(TargetCamera, lastObject, Direction, MinDistance);
        }

        [ContextMenu("LoadNextObject")]
        protected void LoadNextObject()
        {
            // Created on first load when the serialized list is absent, so InstantiateObject can
            // append to it.
            if (LoadedObjects == null)
            {
                LoadedObjects = new List<LazyLoadItem>();
            }

            while (true)
            {
                var objToLoad = PopNextObject();
                if (objToLoad != null)
                {
                    // An item whose gate is false now is discarded rather than re-queued, and the
                    // next item is tried in the same call.
                    if (objToLoad.CheckByBinding && !objToLoad.Value)
                    {
                        continue;
                    }

                    InstantiateObject(objToLoad);
                    return;
                }

                // Reached when the queue is empty, including after every remaining item was
                // skipped, or when a null entry is popped; either way this call creates nothing.
                Log.Warn("Tried to load null reference");
                break;
            }
        }

        private LazyLoadItem PopNextObject()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return null;
            }

            var result = ObjectsToLoad[0];
            ObjectsToLoad.RemoveAt(0);
            return result;
        }

        protected virtual void InstantiateObject(LazyLoadItem objToLoad)
        {
            if (objToLoad == null)
            {
                Log.Error("Object to instantiating is null");
                return;
            }

            // The item keeps the new child, so IsLoadNeeded can measure from it once the item is
            // appended below.
            objToLoad.Instance = Container.AddChildWithInit(objToLoad.ObjectToLoad, null, true);
            LoadedObjects.Add(objToLoad);
        }

        protected override void RegisterPaths()
        {
            if (ObjectsToLoad == null)
            {
                return;
            }

            // Only gated items still in the queue register their paths; each path is passed by ref
            // so RegisterPath can write it back.
            foreach (var loadItem in ObjectsToLoad.Where(loadItem => loadItem.CheckByBinding))
            {
                RegisterPath(ref loadItem.Path);
            }
        }

        protected override void Bind()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return;
            }

            foreach (var loadItem in ObjectsToLoad.Where(loadItem => loadItem.CheckByBinding))
            {
                // EmptyList gates read a collection; all other check types read a property.
                if (loadItem.CheckType == BooleanBinding.CheckTypes.EmptyList)
                {
                    loadItem.Bind(FindCollection(loadItem.Path));
                }
                else
                {
                    loadItem.Bind(FindProperty(loadItem.Path));
                }
            }

            // Checks right away, now that the gates can be read.
            Update();
        }

        protected override void Unbind()
        {
            // Instances already created stay in place; only their gate links are cleared.
            if (ObjectsToLoad != null)
            {
                Unbind(ObjectsToLoad);
            }

            if (LoadedObjects != null)
            {
                Unbind(LoadedObjects);
            }
        }

        private static void Unbind(IEnumerable<LazyLoadItem> objectsToLoad)
        {
            foreach (var loadItem in objectsToLoad.Where(loadItem => loadItem.CheckByBinding))
            {
                loadItem.Undind();
            }
        }
    }
}
