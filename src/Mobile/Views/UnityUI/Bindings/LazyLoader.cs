/*
 * Instantiates a serialized list of prefabs under Container one at a time, as the drag camera
 * comes within MinDistance of the last instantiated object. Each frame, Update runs a countdown
 * like a list binding: after a successful attempt it waits MinFramesDelta frames, otherwise it
 * retries next frame. An item can be gated by a bound boolean (a property check, or a non-empty
 * collection). A gated item whose value is false when popped is dropped. Binding follows the base
 * lifecycle: RegisterPaths registers gated items' paths, Bind connects each to a collection or
 * property, then tries a load, and Unbind clears both lists' bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.Views.UnityUI.Common;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;
using BindingPath = Assets.Core.Views.Base.Common.Bindings.Core.BindingPath;

namespace Assets.Mobile.Views.UnityUI.Bindings
{
    public class LazyLoader : BaseBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UUIDragCamera TargetCamera;
        public GameObject Container;
        public LazyLoadHelper.Direction Direction;
        public int MinFramesDelta = 1;
        public int PreDelayFrames;
        public float MinDistance;
        /// <summary>
        /// Items already instantiated, in load order; the last one's Instance is the distance
        /// reference.
        /// </summary>
        public List<LazyLoadItem> LoadedObjects;
        /// <summary>
        /// Queue consumed from index 0; popped items leave it for good, whether instantiated or
        /// skipped by their gate.
        /// </summary>
        public List<LazyLoadItem> ObjectsToLoad;

        private int _framesToLoad;

        protected override void OnStart()
        {
            if (TargetCamera == null)
            {
                TargetCamera = GetComponent<UUIDragCamera>();
            }

            _framesToLoad = PreDelayFrames;
            base.OnStart();
            // With PreDelayFrames at 0 this tries a load right after start instead of waiting for
            // the first frame.
            Update();
        }

        protected void Update()
        {
            if (_framesToLoad > 0)
            {
                _framesToLoad--;
            }
            else
            {
                // E.g. MinFramesDelta 2: after a load, two frames decrement 2 to 1 and 1 to 0, and
                // the third tries again.
                _framesToLoad = TryToLoad() ? MinFramesDelta : 0;
            }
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

            // Unlike Direction-based selection, the reference is always the most recently loaded
            // instance, or the container before any load.
            var lastObject = LoadedObjects != null && LoadedObjects.Count > 0
                                 ? LoadedObjects[LoadedObjects.Count - 1].Instance
                                 : Container;

            return LazyLoadHelper.IsCloseToEdge(TargetCamera, lastObject, Direction, MinDistance);
        }

        [ContextMenu("LoadNextObject")]
        protected void LoadNextObject()
        {
            if (LoadedObjects == null)
            {
                LoadedObjects = new List<LazyLoadItem>();
            }

            // Keeps popping until one item is instantiated or the queue runs dry; if the last
            // queued items are all gated off, the loop ends on an empty pop, which logs the
            // warning below.
            while (true)
            {
                var objToLoad = PopNextObject();
                if (objToLoad != null)
                {
                    // Ungated items always load; gated ones only if Value is true at the moment
                    // they are popped.
                    if (!objToLoad.CheckByBinding || objToLoad.Value)
                    {
                        InstantiateObject(objToLoad);
                        break;
                    }
                }
                else
                {
                    Log.Warn("Tried to load null reference");

                    if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
                    {
                        break;
                    }
                }
            }
        }

        private LazyLoadItem PopNextObject()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count == 0)
            {
                return null;
            }

            var loadItem = ObjectsToLoad[0];
            ObjectsToLoad.RemoveAt(0);
            return loadItem;
        }

        protected virtual void InstantiateObject(LazyLoadItem objToLoad)
        {
            if (objToLoad == null)
            {
                Log.Error("Object to instantiating is null");
                return;
            }

            // Storing the new instance on the item lets IsLoadNeeded measure from it once it is
            // the last loaded.
            objToLoad.Instance = Container.AddChildWithInit(objToLoad.ObjectToLoad, null, true);
            LoadedObjects.Add(objToLoad);
        }

        protected override void RegisterPaths()
        {
            if (ObjectsToLoad == null)
            {
                return;
            }

            // Only items still queued are covered, so this sees fewer items once loading has
            // begun; the path is passed by ref so registration can update the item's own field.
            foreach (var item in ObjectsToLoad.Where(loadItem => loadItem.CheckByBinding))
            {
                RegisterPath(ref item.Path);
            }
        }

        protected override void Bind()
        {
            if (ObjectsToLoad == null || ObjectsToLoad.Count <= 0)
            {
                return;
            }

            foreach (var item in ObjectsToLoad.Where(loadItem => loadItem.CheckByBinding))
            {
                // EmptyList checks need the collection itself; every other check type reads a
                // property.
                if (item.CheckType == BooleanBinding.CheckTypes.EmptyList)
                {
                    item.Bind(FindCollection(item.Path));
                }
                else
                {
                    item.Bind(FindProperty(item.Path));
                }
            }

            // Tries a load only after gates are connected, so gated items are judged on live
            // values.
            Update();
        }

        protected override void Unbind()
        {
            // Loaded items keep their bindings after moving lists, so both lists are cleared.
            if (ObjectsToLoad != null) Unbind(ObjectsToLoad);
            if (LoadedObjects != null) Unbind(LoadedObjects);
        }

        private static void Unbind(IEnumerable<LazyLoadItem> objectsToLoad)
        {
            foreach (var item in objectsToLoad.Where(loadItem => loadItem.CheckByBinding))
            {
                item.Undind();
            }
        }

        /// <summary>
        /// Serializable so items can be configured in the inspector; Instance is excluded because
        /// it exists only at runtime.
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
            [NonSerialized]
            public GameObject Instance;

            private Func<bool> _getter;

            private IContextCollection _collection;
            private Property _property;
            public Action<LazyLoadItem> OnChange;

            /// <summary>
            /// EmptyList is true when the bound collection has items; other types use the getter.
            /// Unbound yields false, and Invert flips the result, so an unbound inverted item reads
            /// true.
            /// </summary>
            public bool Value
            {
                get
                {
                    var value = CheckType == BooleanBinding.CheckTypes.EmptyList
                                    ? _collection != null && _collection.Count > 0
                                    : (_getter != null && _getter());

                    return (value != Invert);
                }
            }

            public void Bind(Property property)
            {
                _property = property;
                // Builds the getter from the property, the check type and Reference; Value calls
                // it on each read.
                PropertiesHelper.UpdateSubscriber(out _getter, CheckType, _property, Reference, false);
            }

            public void Bind(IContextCollection collection)
            {
                _collection = collection;
            }

            /// <summary>
            /// After this, Value falls back to false, or to true when Invert is set.
            /// </summary>
            public void Undind()
            {
                _getter = null;
                _collection = null;
                _property = null;
            }
        }
    }
}
