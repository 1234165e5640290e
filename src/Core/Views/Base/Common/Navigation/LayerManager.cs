/*
 * Keeps one root GameObject per LayerId value, built lazily from the static View on first use, and
 * tracks for each root a count of active elements, a camera and an optional state handler. Public
 * calls pass through InitIfNeeded, which checks for the main thread and a set View before building
 * the roots. Show and Hide switch a layer's object or handler directly, while AttachElementToLayer
 * and DetachElementFromLayer adjust the count and report a change only when the layer's active
 * flag flips. Every reported change goes through RaiseChanged, which binds or unbinds the
 * listeners on that layer, queues a global event when Ground turns inactive, and then invokes
 * LayerEnableChanged. Scene unloading forgets the roots without destroying them, so the next call
 * rebuilds them, reusing any scene objects found by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Threads;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Utils;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.ViewModel.Common.Navigation.GlobalEvents;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public class LayerManager : ILayerManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The accessors change the delegate under a lock on this instance.
        /// </summary>
        public event Action<LayerId, bool> LayerEnableChanged
        {
            add { lock (this) { m_LayerEnableChanged += value; } }
            remove { lock (this) { m_LayerEnableChanged -= value; } }
        }

        /// <summary>
        /// Indexed by the integer value of LayerId; null until InitIfNeeded builds it and again
        /// after Reset, which makes the next call rebuild it.
        /// </summary>
        private LayerState[] m_LayerRoots;

        /// <summary>
        /// Объекты, реализующие ILayerStateListener, подписанные на изменения состояний слоев.
        /// </summary>
        private readonly HashSet<ILayerStateListener> m_Listeners = new HashSet<ILayerStateListener>();
        /// <summary>
        /// Делегат события изменения состояния слоя.
        /// </summary>
        private Action<LayerId, bool> m_LayerEnableChanged;

        public LayerManager()
        {
            // Without this subscription the roots of an unloaded scene would still be held after a
            // scene change.
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
        }

        /// <summary>
        /// Binds every listener on the given layer when state is true and unbinds it when false;
        /// listeners on other layers are left alone.
        /// </summary>
        public void ProcessLayerState(LayerId layerId, bool state)
        {
            if (!MainThread.IsCurrent)
                throw new InvalidOperationException("Attempt of executing code from non-main thread!");

            foreach (var listener in m_Listeners)
            {
                if (!listener.IsOnLayer(layerId))
                    continue;
                if (state)
                    listener.Bind();
                else
                    listener.Unbind();
            }
        }

        /// <summary>
        /// Подписка объекта на изменения состояний всех слоев. 
        /// Объект сразу привязывается, если его слой активен на момент подписки.
        /// </summary>
        /// <param name="listener">Объект подписчик.</param>
        public void SubscribeOnLayersStateChange(ILayerStateListener listener)
        {
            // The set ignores a second Add of the same listener, but the Bind loop below still
            // runs again for it.
            m_Listeners.Add(listener);
            InitIfNeeded();
            // Bind runs once for each active layer the listener belongs to, so a listener on two
            // active layers is bound twice.
            for (int i = 0; i < m_LayerRoots.Length; i++)
            {
                if (listener.IsOnLayer((LayerId)i) && m_LayerRoots[i].IsActive)
                    listener.Bind();
            }
        }

        /// <summary>
        /// Отписка.
        /// </summary>
        /// <param name="listener">Объект подписчик.</param>
        public void UnsubscribeOnLayersStateChange(ILayerStateListener listener)
        {
            // Unbind runs even if the listener was never subscribed.
            listener.Unbind();
            m_Listeners.Remove(listener);
        }

        /// <summary>
        /// Must be set before any call that reaches InitIfNeeded, or that call throws
        /// InvalidOperationException.
        /// </summary>
        public static ILayerManagerView View { get; protected set; }

        public void Show(LayerId layerId)
        {
            InitIfNeeded();
            // ApplyStateToLayer does nothing if the layer is already in the requested state.
            ApplyStateToLayer(layerId, m_LayerRoots[(int)layerId], true);
        }

        public void Hide(LayerId layerId)
        {
            InitIfNeeded();
            ApplyStateToLayer(layerId, m_LayerRoots[(int)layerId], false);
        }

        /// <summary>
        /// Показывает все слои ниже заданного и очищает заданный слой.
        /// </summary>
        /// <param name="layerId">Слой, ниже которого будут показаны слои</param>
        public void ShowLower(LayerId layerId)
        {
            InitIfNeeded();
            
            // Only layers with a smaller numeric id are shown: for a layerId of 3, layers 0, 1 and
            // 2 are shown and layer 3 is then cleared.
            for (var i = 0; i < (int) layerId; ++i)
            {
                ApplyStateToLayer((LayerId)i, m_LayerRoots[i], true);
            }

            // ClearLayer drops the layer's count to zero and always raises a change, even if the
            // layer was already inactive.
            ClearLayer(layerId);
        }

        /// <summary>
        /// Скрывает все слои ниже заданного.
        /// </summary>
        /// <param name="layerId">Слой, ниже которого будут скрыты слои</param>
        public void HideLower(LayerId layerId)
        {
            InitIfNeeded();

            // Like ShowLower, this touches only ids below layerId and leaves the given layer as it
            // is.
            for (var i = 0; i < (int) layerId; ++i)
            {
                ApplyStateToLayer((LayerId)i, m_LayerRoots[i], false);
            }
        }

        public GameObject GetLayerRoot(LayerId layerId)
        {
            InitIfNeeded();
            var root = m_LayerRoots[(int)layerId];
            return root.Layer;
        }

        public T GetChildComponent<T>(LayerId layerId) where T : Component
        {
            var root = GetLayerRoot(layerId);
            // Searches only the direct children of the layer root.
            return root.GetChildComponent<T>();
        }

        public Component GetChildComponent(LayerId layerId, Type type)
        {
            var root = GetLayerRoot(layerId);
            return root.GetChildComponent(type);
        }

        public Camera GetLayerCamera(LayerId layerId)
        {
            // The camera is looked up among the root's direct children on every call; InitIfNeeded
            // stores the camera from View.InitLayer separately.
            return GetChildComponent<Camera>(layerId);
        }

        public GameObject AddObject(LayerId layerId, GameObject gameObj, bool isInstance = false)
        {
            InitIfNeeded();
            LayerState root = m_LayerRoots[(int)layerId];
            // The object is placed under the layer's root with the same depth that ToDepth gives
            // the layer.
            return View.Add(root.Layer, gameObj, !isInstance, ToDepth(layerId));
        }

        /// <summary>
        /// Обработчик выгрузки сцены (перехода на другую сцену).
        /// </summary>
        private void OnSceneUnloading()
        {
            // Passing false drops the array without destroying the root objects, so they can be
            // found again by name in GameObject.Find when the roots are rebuilt.
            Reset(false);
        }

        public Vector2 GetRootSize(LayerId id)
        {
            InitIfNeeded();
            var root = GetLayerRoot(id);
            if (root == null)
            {
                Log.Error("Failed to get Root Size: Forms LayerRoot not found");
                return Vector2.zero;
            }
            return View.GetRootSize(root);
        }

        public Vector2 GetMainRootSize()
        {
            InitIfNeeded();
            return View.GetMainRootSize();
        }

        public Camera GetLayerCamera(LayerMask mask)
        {
            InitIfNeeded();
            
            for (var i = 0; i < m_LayerRoots.Length; ++i)
            {
                var currRoot = m_LayerRoots[i];
                // Compares the root object's layer number with the mask through LayerMask's
                // implicit conversion to int; the first match in index order wins, otherwise null
                // is returned.
                if (currRoot.Layer.layer == mask)
                    return currRoot.Camera;
            }

            return null;
        }

        /// <summary>
        /// Метод преобразования номера слоя в значение глубины, с которым он создается.
        /// </summary>
        /// <param name="layerId">Номер слоя.</param>
        /// <returns>Значение глубины</returns>
        public static int ToDepth(LayerId layerId)
        {
            const int delta = 100;
            // Gives each layer a band of 100: for example, id 0 maps to 100 and id 2 to 300.
            return ((int)layerId + 1)*delta;
        }

        /// <summary>
        /// Инициализация корней слоев, если она еще не выполнена.
        /// </summary>
        private void InitIfNeeded()
        {
            // Every public path goes through here, which enforces main-thread
            // access and the presence of a view.
            if (!MainThread.IsCurrent)
                throw new ThreadStateException("Attempt of executing code from another thread!");

            // Checked on every call, not only on the first, because View is static and can change.
            if (View == null)
                throw new InvalidOperationException("Failed to initialize LayerManager: View was not set!");

            if (m_LayerRoots != null)
                return;

            // If MainRoot is missing after View.Init, the method logs and returns with
            // m_LayerRoots still null, so initialization is tried again on the next call.
            View.Init();

            if (View.MainRoot == null)
            {
                Log.Error("Cannot init LayerManagerView's layers roots: MainRoot nor found on scene.");
                return;
            }

            // Slot i is paired with the enum value (LayerId)i, which assumes the LayerId values
            // run from 0 to count minus 1.
            var layerIdsCount = Enum.GetValues(typeof(LayerId)).Length;
            m_LayerRoots = new LayerState[layerIdsCount];

            for (var i = 0; i < layerIdsCount; i++)
            {
                var currLayer = (LayerId)i;

                // it is possible to have the pre-generated layers on scene (from the editor)
                var layerName = string.Format("Layer{0}", currLayer);
                // A root made earlier, for example in the editor, is reused when its name matches:
                // LayerId.Ground looks for "LayerGround".
                var layerRoot = GameObject.Find(layerName);

                if (layerRoot == null)
                {
                    // A new root goes under MainRoot with depth -1. The change is raised before
                    // the slot for this layer is filled, so listeners hear of it during
                    // initialization.
                    layerRoot = View.Add(View.MainRoot, new GameObject(), false, -1);
                    layerRoot.name = layerName;
                    RaiseChanged(currLayer, (bool)layerRoot);
                }

                // The offset is set for reused roots as well as new ones.
                layerRoot.transform.position = View.GetInitialLayerOffset(currLayer);

                var camera = View.InitLayer(layerRoot, currLayer.ToString(), ToDepth(currLayer));

                var handler = layerRoot.GetComponent<ILayerStateHandler>();
                m_LayerRoots[i] = new LayerState { Layer = layerRoot, Handler = handler, Camera = camera };

                // A root whose handler is already active starts with a count of 1, so IsActive is
                // true. A root without a handler starts at 0 whatever its activeSelf is.
                if ((handler != null) && (handler.Active))
                    m_LayerRoots[i].IncrementActiveElements();
            }
        }

        /// <summary>
        /// With destroy set, each layer is first hidden, which raises its change, and then its root
        /// object is destroyed. In both cases the array is dropped, so the next call rebuilds it.
        /// </summary>
        private void Reset(bool destroy)
        {
            if (m_LayerRoots == null)
                return;
            
            if (destroy)
            {
                for (var i = 0; i < m_LayerRoots.Length; ++i)
                {
                    var currRoot = m_LayerRoots[i];
                    ApplyStateToLayer((LayerId)i, currRoot, false);

                    if (currRoot.Layer)
                        UnityEngine.Object.Destroy(currRoot.Layer);
                }
            }

            m_LayerRoots = null;
        }

        private void ApplyStateToLayer(LayerId id, LayerState layer, bool state)
        {
            // Uses Unity's null check, so a destroyed root is skipped without raising any change.
            if (!layer.Layer)
                return;

            // The current state comes from the handler when there is one, otherwise from
            // activeSelf. A request that matches it raises no event.
            var oldState = (layer.Handler == null) ? layer.Layer.activeSelf : layer.Handler.Active;
            if (state == oldState)
                return;

            if (layer.Handler != null)
            {
                // With a handler, showing adds one to the count and hiding clears it. Without a
                // handler only SetActive runs and the count is left as it is.
                layer.Handler.ApplyLayerState(state);

                if (state)
                    layer.IncrementActiveElements();
                else
                    layer.DeactivateLayer();
            }
            else
                layer.Layer.SetActive(state);

            RaiseChanged(id, state);
        }

        private void RaiseChanged(LayerId id, bool state)
        {
            // Listeners are bound or unbound first, then the Ground event is queued, then
            // LayerEnableChanged subscribers run.
            ProcessLayerState(id, state);
            if (id == LayerId.Ground && !state)
            {
                StaticEvent.DispatchEnqueue(new GlobalEventGroundLayerBecameInavtive());                
            }

            if (m_LayerEnableChanged != null)
                m_LayerEnableChanged(id, state);      
        }
        
        public void DetachElementFromLayer(LayerId layerId)
        {
            if (m_LayerRoots == null)
                return;

            var layer = m_LayerRoots[(int) layerId];
            // Because LayerState is a class, the changes below go into the stored entry. A change
            // is raised only on a flip: a count going from 1 to 0 raises false, while 2 to 1
            // raises nothing.
            var oldState = layer.IsActive;

            // A detach from an empty layer leaves the count at zero.
            layer.DecrementActiveElements();
            if (layer.IsActive != oldState)
                UpdateLayerState(layerId);
        }

        public void AttachElementToLayer(LayerId layerId)
        {
            if (m_LayerRoots == null)
                return;

            var layer = m_LayerRoots[(int) layerId];
            var oldState = layer.IsActive;

            // For example, 0 to 1 raises true through UpdateLayerState, and 1 to 2 raises nothing.
            layer.IncrementActiveElements();
            if (layer.IsActive != oldState)
                UpdateLayerState(layerId);
        }

        private void ClearLayer(LayerId layerId)
        {
            if (m_LayerRoots == null)
                return;

            var layer = m_LayerRoots[(int) layerId];
            layer.DeactivateLayer();

            UpdateLayerState(layerId);
        }

        private void UpdateLayerState(LayerId layerId)
        {
            var layer = m_LayerRoots[(int) layerId];
            // Raises the state taken from the count and sets the camera to match. The layer's
            // GameObject and handler are not changed here.
            RaiseChanged(layerId, layer.IsActive);

            UpdateCameraState(layer);
        }

        private void UpdateCameraState(LayerState root)
        {
            if (root == null || root.Camera == null)
                return;

            root.Camera.enabled = root.IsActive;
        }

        /// <summary>
        /// A reference type, so a local copy taken from m_LayerRoots changes the array entry it
        /// came from.
        /// </summary>
        private class LayerState
        {
            public GameObject Layer;
            public ILayerStateHandler Handler;
            public Camera Camera;

            /// <summary>
            /// Never drops below zero: DecrementActiveElements stops at 0 and DeactivateLayer
            /// resets it to 0.
            /// </summary>
            private int _activeElementsCount;

            public bool IsActive
            {
                get { return _activeElementsCount > 0; }
            }

            public void IncrementActiveElements()
            {
                ++_activeElementsCount;
            }

            public void DecrementActiveElements()
            {
                if (_activeElementsCount > 0)
                    --_activeElementsCount;
            }

            public void DeactivateLayer()
            {
                _activeElementsCount = 0;
            }
        }
    }
}
