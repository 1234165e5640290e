/*
 * Keeps one root GameObject per LayerId, found or created in the scene on first use, and switches
 * each layer on or off through an ILayerStateHandler on its root or by activating the root itself.
 * Elements attach to a layer through a per-layer counter; the layer counts as active while that
 * counter is above zero, and its camera follows that flag. Every change goes through RaiseChanged,
 * which first binds or unbinds the listeners on that layer and then fires LayerEnableChanged. A
 * static view does the scene work, and unloading a scene drops the cached roots so they are found
 * again later.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using Core.Dependencies.Logging;
    using Core.Model;
    using UnityEngine;
    using Views.UnityUI.Extensions.Navigation;
    using Component = UnityEngine.Component;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Public methods that touch roots call InitIfNeeded first, so they must run on the main thread
    /// and need View to be set.
    /// </summary>
    public class LayerManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly HashSet<ILayerStateListener> _listeners = new HashSet<ILayerStateListener>();

        public LayerManager()
        {
            // On scene unload the cached roots are only forgotten, not destroyed; the next call
            // rebuilds them from the new scene.
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            // View is static, so constructing another LayerManager replaces the view shared by
            // every instance.
            InitView();
        }

        /// <summary>
        ///     Объект, ответственный за управление слоями (дефолтная реализация)
        /// </summary>
        public static ILayerManagerView View { get; protected set; }

        /// <summary>
        /// Indexed by the integer value of LayerId, which assumes the enum values run from 0 to
        /// count minus 1. It stays null until InitIfNeeded succeeds and after Reset.
        /// </summary>
        private LayerState[] _layerRoots;

        private Action<LayerId, bool> _changed;

        public event Action<LayerId, bool> LayerEnableChanged
        {
            add { _changed += value; }
            remove { _changed -= value; }
        }

        /// <summary>
        ///     Set new state of layer, informing layer about state changed by callback.
        /// </summary>
        public void ProcessLayerState(LayerId layerId, bool state)
        {
            if (!AppModel.MainThread.IsCurrent)
            {
                throw new InvalidOperationException("Attempt of executing code from non-main thread!");
            }

            foreach (ILayerStateListener listener in _listeners)
            {
                if (!listener.IsOnLayer(layerId))
                {
                    continue;
                }

                if (state)
                {
                    listener.Bind();
                }
                else
                {
                    listener.Unbind();
                }
            }
        }

        /// <summary>
        /// listeners will raise their Hide/Show method.
        /// </summary>
        /// <param name="listener">listener</param>
        public void SubscribeOnLayersStateChange(ILayerStateListener listener)
        {
            // The set ignores a listener that is already registered, but the bind check below
            // still runs for it.
            _listeners.Add(listener);
            InitIfNeeded();
            
            // if newly added listener is on active layer -> show it right now
            for (int i = 0; i < _layerRoots.Length; i++)
            {
                if (listener.IsOnLayer((LayerId) i) && _layerRoots[i].IsActive)
                {
                    listener.Bind();
                }
            }
        }

        /// <summary>
        /// Removes listener from internal listeners list.
        /// </summary>
        /// <param name="listener">listener for deleting</param>
        public void UnsubscribeOnLayersStateChange(ILayerStateListener listener)
        {
            // Unbind is called even if the listener's layer is inactive or the listener was never
            // added.
            listener.Unbind();
            _listeners.Remove(listener);
        }

        public void Show(LayerId layerId)
        {
            InitIfNeeded();
            ApplyStateToLayer(layerId, _layerRoots[(int) layerId], true);
        }

        public void Hide(LayerId layerId)
        {
            InitIfNeeded();
            ApplyStateToLayer(layerId, _layerRoots[(int) layerId], false);
        }

        /// <summary>
        /// Example: ShowLower with a LayerId of value 2 shows layers 0 and 1, then clears layer 2,
        /// which sets its counter to zero, reports it as inactive and disables its camera.
        /// </summary>
        public void ShowLower(LayerId layerId)
        {
            InitIfNeeded();

            for (int i = 0; i < (int) layerId; i++)
            {
                ApplyStateToLayer((LayerId) i, _layerRoots[i], true);
            }

            ClearLayer(layerId);
        }

        /// <summary>
        /// Hides only the layers below layerId; layerId itself keeps its state.
        /// </summary>
        public void HideLower(LayerId layerId)
        {
            InitIfNeeded();

            for (int i = 0; i < (int) layerId; i++)
            {
                ApplyStateToLayer((LayerId) i, _layerRoots[i], false);
            }
        }

        public GameObject GetLayerRoot(LayerId layerId)
        {
            InitIfNeeded();
            LayerState state = _layerRoots[(int) layerId];
            return state.Layer;
        }

        /// <summary>
        /// Searches only the direct children of the layer root, not the root itself or deeper
        /// descendants.
        /// </summary>
        public T GetChildComponent<T>(LayerId layerId) where T : Component
        {
            GameObject gameObject = GetLayerRoot(layerId);
            return GetGameObjectChildComponenents.GetChildComponent<T>(gameObject);
        }

        public Component GetChildComponent(LayerId layerId, Type type)
        {
            GameObject gameObject = GetLayerRoot(layerId);
            return GetGameObjectChildComponenents.GetChildComponent(gameObject, type);
        }

        public Camera GetLayerCamera(LayerId layerId)
        {
            return GetChildComponent<Camera>(layerId);
        }

        public GameObject AddObject(LayerId layerId, GameObject gameObj, bool isInstance = false)
        {
            InitIfNeeded();

            LayerState state = _layerRoots[(int) layerId];
            // The third argument tells the view whether gameObj is a prefab to instantiate;
            // passing isInstance true means the object is used as given.
            return View.Add(state.Layer, gameObj, !isInstance, ToDepth(layerId));
        }

        private void OnSceneUnloading()
        {
            Reset(destroy: false);
        }

        public Vector2 GetRootSize(LayerId id)
        {
            InitIfNeeded();

            GameObject root = GetLayerRoot(id);
            if (root == null)
            {
                Log.Error("Failed to get Root Size: Forms LayerRoot not found");
                // A missing root gives a zero size instead of an exception.
                return new Vector2();
            }

            return View.GetRootSize(root);
        }

        public Vector2 GetMainRootSize()
        {
            InitIfNeeded();
            return View.GetMainRootSize();
        }

        /// <summary>
        ///     Get LayerCamera by camera mask.
        /// </summary>
        /// <param name="mask">Required camera mask</param>
        public Camera GetLayerCamera(LayerMask mask)
        {
            InitIfNeeded();

            // Compares the GameObject layer of each root with the integer value of the mask and
            // returns the first match's camera, or null when none matches.
            for (int i = 0; i < _layerRoots.Length; i++)
            {
                if (_layerRoots[i].Layer.layer == (int)mask)
                {
                    return _layerRoots[i].Camera;
                }
            }

            return null;
        }

        private static int ToDepth(LayerId layerId)
        {
            // Spaces layer depths 100 apart: value 0 gives 100, value 2 gives 300. Roots created
            // in InitIfNeeded are added with depth -1.
            return ((int) layerId + 1) * 100;
        }

        private void InitIfNeeded()
        {
            if (!AppModel.MainThread.IsCurrent)
            {
                // Throws ThreadStateException here, while ProcessLayerState throws
                // InvalidOperationException for the same condition.
                throw new ThreadStateException("Attempt of executing code from another thread!");
            }

            if (View == null)
            {
                throw new InvalidOperationException("Failed to initialize LayerManager: View was not set!");
            }

            if (_layerRoots != null)
            {
                return;
            }

            View.Init();
            if (View.MainRoot == null)
            {
                Log.Error("Cannot init LayerManagerView's layers roots: MainRoot nor found on scene.");
                // Leaves _layerRoots null, so the next call runs View.Init and this search again.
                return;
            }

            int count = Enum.GetValues(typeof (LayerId)).Length;
            _layerRoots = new LayerState[count];
            for (int i = 0; i < count; i++)
            {
                LayerId layerId = (LayerId) i;
                // A root is looked up by the name "Layer" followed by the LayerId name, and
                // created under MainRoot only if no object with that name exists.
                string name = string.Format("Layer{0}", layerId);
                GameObject go = GameObject.Find(name);
                if (go == null)
                {
                    go = View.Add(View.MainRoot, new GameObject(), isPrefab: false, depth: -1);
                    go.name = name;
                    RaiseChanged(layerId, go);
                }

                go.transform.position = View.GetInitialLayerOffset();

                Camera camera = View.InitLayer(go, layerId.ToString(), ToDepth(layerId));
                ILayerStateHandler handler = go.GetComponent<ILayerStateHandler>();
                _layerRoots[i] = new LayerState {Layer = go, Handler = handler, Camera = camera};

                // A handler that is already active starts the counter at one, so the layer counts
                // as active without any attached element.
                if (handler != null && handler.Active)
                {
                    _layerRoots[i].IncrementActiveElements();
                }
            }
        }

        private void Reset(bool destroy)
        {
            if (_layerRoots == null)
            {
                return;
            }

            if (destroy)
            {
                for (int i = 0; i < _layerRoots.Length; i++)
                {
                    LayerState state = _layerRoots[i];
                    // Hiding each layer before destroying it makes listeners unbind and
                    // LayerEnableChanged fire for every layer that was on.
                    ApplyStateToLayer((LayerId) i, state, false);

                    if (state.Layer != null)
                    {
                        Object.Destroy(state.Layer);
                    }
                }
            }
            _layerRoots = null;
        }

        private void ApplyStateToLayer(LayerId id, LayerState layer, bool state)
        {
            // The Unity bool conversion treats a destroyed root as missing too, so such a layer is
            // skipped silently.
            if (!layer.Layer)
            {
                return;
            }

            bool currentState = layer.Handler == null
                                    ? layer.Layer.activeSelf
                                    : layer.Handler.Active;
            // Matching the current state is a no-op, so no listener calls or events happen for a
            // repeated Show or Hide.
            if (state == currentState)
            {
                return;
            }

            if (layer.Handler != null)
            {
                layer.Handler.ApplyLayerState(state);

                if (state)
                {
                    // With a handler, showing adds one to the counter and hiding zeroes it;
                    // without a handler the counter is left unchanged. The camera is not touched
                    // here.
                    layer.IncrementActiveElements();
                }
                else
                {
                    layer.DeactivateLayer();
                }
            }
            else
            {
                layer.Layer.SetActive(state);
            }

            RaiseChanged(id, state);
        }

        /// <summary>
        ///     Call LayerEnableChanged
        /// </summary>
        private void RaiseChanged(LayerId id, bool state)
        {
            // Listeners are bound or unbound before LayerEnableChanged subscribers are called.
            ProcessLayerState(id, state);

            if (_changed != null)
            {
                _changed(id, state);
            }
        }

        /// <summary>
        /// Decreases activity of layer, it can be hidden.
        /// </summary>
        /// <param name="layerId">Target layer</param>
        public void DetachElementFromLayer(LayerId layerId)
        {
            // Unlike Show and Hide, this does not initialize the roots; before initialization it
            // does nothing.
            if (_layerRoots == null)
            {
                return;
            }

            LayerState state = _layerRoots[(int) layerId];
            bool oldState = state.IsActive;
            // A detach from an empty layer leaves the count at zero.
            state.DecrementActiveElements();

            // Only a change between zero and non-zero is reported: a count of 2 going to 1 stays
            // active and raises nothing, while 1 going to 0 reports the layer as inactive and
            // disables its camera.
            if (state.IsActive != oldState)
            {
                // Updates only listeners, events and the camera; the handler and the root's active
                // flag are not changed.
                UpdateLayerState(layerId);
            }
        }

        /// <summary>
        /// Increases activity of layer, it will be shown.
        /// </summary>
        /// <param name="layerId">Target layer</param>
        public void AttachElementToLayer(LayerId layerId)
        {
            if (_layerRoots == null)
            {
                return;
            }

            LayerState state = _layerRoots[(int)layerId];
            bool oldState = state.IsActive;
            state.IncrementActiveElements();

            // A count going from 0 to 1 reports the layer as active and enables its camera;
            // further attaches only raise the count.
            if (state.IsActive != oldState)
            {
                UpdateLayerState(layerId);
            }
        }

        /// <summary>
        /// Clears activity of target layer.
        /// </summary>
        /// <param name="layerId">Target layer</param>
        private void ClearLayer(LayerId layerId)
        {
            if (_layerRoots == null)
            {
                return;
            }

            LayerState state = _layerRoots[(int) layerId];
            state.DeactivateLayer();
            // Reports and updates the camera unconditionally, even if the counter was already
            // zero.
            UpdateLayerState(layerId);
        }

        private void UpdateLayerState(LayerId layerId)
        {
            LayerState state = _layerRoots[(int)layerId];
            RaiseChanged(layerId, state.IsActive);
            UpdateCameraState(state);
        }

        private void UpdateCameraState(LayerState root)
        {
            if (root == null || root.Camera == null)
            {
                return;
            }

            root.Camera.enabled = root.IsActive;
        }

        private void InitView()
        {
            View = new LayerManagerViewUUI();
        }

        private class LayerState
        {
            public GameObject Layer;
            public ILayerStateHandler Handler;
            public Camera Camera;
            /// <summary>
            /// Number of attached elements; DecrementActiveElements keeps it from going below zero.
            /// </summary>
            private int _activeElementsCount;

            public bool IsActive
            {
                get { return _activeElementsCount > 0; }
            }

            public void IncrementActiveElements()
            {
                _activeElementsCount++;
            }

            public void DecrementActiveElements()
            {
                if (_activeElementsCount > 0)
                {
                    _activeElementsCount--;
                }
            }

            public void DeactivateLayer()
            {
                _activeElementsCount = 0;
            }
        }
    }

    /// <summary>
    /// Extension methods that return the first component of a given type found on the direct
    /// children of a GameObject.
    /// </summary>
    public static class GetGameObjectChildComponenents
    {
        public static T GetChildComponent<T>(this GameObject gameObject) where T : Component
        {
            // Only the generic overload checks for a null or destroyed object; the Type overload
            // reads transform directly.
            if (!gameObject)
            {
                return null;
            }

            return GetChildComponent(gameObject, typeof (T)) as T;
        }

        public static Component GetChildComponent(this GameObject gameObject, Type type)
        {
            // Enumerating a Transform yields its immediate children in order, so the first child
            // holding the component wins.
            foreach (Transform t in gameObject.transform)
            {
                Component result = t.GetComponent(type);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
