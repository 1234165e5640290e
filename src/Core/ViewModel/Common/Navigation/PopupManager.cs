namespace Assets.Core.ViewModel.Common.Navigation
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;
    using Core.Dependencies.Logging;
    using Core.Views.Base;
    using Core.Views.Base.Common.Managing.ResourceManaging;
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Keeps at most one instance per PopupType, keyed by (int)type, on one layer. While a modal
    /// popup is open, further opens are queued and replayed in order once it closes.
    /// </summary>
    public class PopupManager
    {
        private readonly Dictionary<int, PopupState> _popups = new Dictionary<int, PopupState>();
        private readonly List<PopupQueueState> _modalQueue = new List<PopupQueueState>();
        private readonly LayerId _targetLayer;
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static and true by default, so every CloseSync destroys all popups that are not open,
        /// and the next open creates them again from the prefab.
        /// </summary>
        public static bool DisableCache = true;

        private bool _modalMode;
        /// <summary>
        /// Collects the keys to remove after the loop, because a Dictionary cannot change while it
        /// is enumerated.
        /// </summary>
        private List<int> _typesCache;

        public PopupManager(LayerId targetLayer)
        {
            _targetLayer = targetLayer;
            OpenedPopupType = null;
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            AppViewModel.OnMemoryWarning += OnMemoryWarning;
            AppViewModel.OnSceneLoaded += OnSceneLoaded;
        }

        private event Action<IPopupState> _popupChanged;

        public event Action<IPopupState> PopupChanged
        {
            add { _popupChanged += value; }
            remove { _popupChanged -= value; }
        }

        public PopupType? OpenedPopupType { get; private set; }

        /// <summary>
        /// Open, Close and TryCance actions are made on Main Thread
        /// It will executed as well from MainThread, but on next frame after all buffered commands.
        /// Most compatible version for sub-controllers.
        /// </summary>
        public void Open(PopupType type, object state = null)
        {
            AppViewModel.CallOnNextFrame<PopupType, object>(OpenSync, type, state, "Popups.Open");
        }

        /// <summary>
        /// It will executed as well from MainThread, but on next frame after all buffered commands.
        /// Most compatible version for sub-controllers.
        /// </summary>
        public void Close(PopupType type)
        {
            AppViewModel.CallOnNextFrame<PopupType>(CloseSync, type, "Popups.Close");
        }

        /// <summary>
        /// It will executed as well from MainThread, but on next frame after all buffered commands.
        /// Most compatible version for sub-controllers.
        /// </summary>
        public void TryCancel(PopupType type)
        {
            AppViewModel.CallOnNextFrame<PopupType>(TryCancelSync, type, "Popups.TryCancel");
        }

        /// <summary>
        /// Opens popup with corresponding type and state
        /// If popup instace not exist it will be created
        /// If there is a modal popup it wait until previosly opened modal one will be closed
        /// </summary>
        public void OpenSync(PopupType type, object state = null)
        {         
            if (_modalMode)
            {
                // The queued entry keeps its state object and is replayed in arrival order.
                _modalQueue.Add(new PopupQueueState{Type = type, State = state});
                return;
            }
            OpenedPopupType = type;

            PopupState pState;
            if (!_popups.TryGetValue((int)type, out pState))
            {
                pState = Create(type);
                if (pState == null)
                {
                    return;
                }
                _popups[(int)type] = pState;
            }

            // Set before Open, so any OpenSync reached during Open is queued behind this popup.
            if (pState.Popup.IsModal)
            {
                _modalMode = true;
            }      
            bool wasOpened = pState.Popup.IsOpened;
            pState.Popup.Open(state, CloseCallback);
            // Only the first open adds an element to the layer; reopening a type that is already
            // open does not.
            if (!wasOpened)
            {
                AppViewModel.Layers.AttachElementToLayer(_targetLayer);
            }

            RaisePopupChanged(pState.Popup);
        }

        /// <summary>
        /// Closes Popup with corresponding type 
        /// If there was a modal popup it will close next popup from modal queue
        /// </summary>
        public void CloseSync(PopupType type)
        {
            bool modalPopupClosed = false;
            // Cleared even when the type is not cached or another popup is still open.
            OpenedPopupType = null;
            PopupState pState;
            if (_popups.TryGetValue((int)type, out pState))
            {
                pState.Popup.Close();
                if (pState.Popup.IsModal)
                {
                    modalPopupClosed = true;
                }
                RaisePopupChanged(pState.Popup);
                AppViewModel.Layers.DetachElementFromLayer(_targetLayer);
            }

            // The queue is replayed only when the popup just closed is modal.
            if (_modalMode)
            {
                if (modalPopupClosed)
                {
                    PurgeModalQueue();
                }
            }

            // Runs after the queue replay, so popups reopened from the queue are open and survive.
            if (DisableCache)
            {
                DestroyClosedPopups();
            }
        }

        /// <summary>
        /// Invokes TryCancel method of the popup
        /// </summary>
        public void TryCancelSync(PopupType type)
        {
            PopupState pState;
            if (_popups.TryGetValue((int) type, out pState))
            {
                pState.Popup.TryCancel();
                RaisePopupChanged(pState.Popup);
            }
        }

        private void CloseCallback(PopupType type, bool sync)
        {
            // sync true closes now; false defers the close to the next frame through Close.
            if (sync)
            {
                CloseSync(type);
            }
            else
            {
                Close(type);
            }
        }

        /// <summary>
        /// Opens all popups from modal queue one by one
        /// </summary>
        private void PurgeModalQueue()
        {
            // Copy and clear before replaying. A modal entry turns _modalMode back on, so the
            // remaining entries are re-added to _modalQueue in the same order.
            _modalMode = false;
            var tempQueue = new List<PopupQueueState>(_modalQueue);
            _modalQueue.Clear();

            foreach (var pState in tempQueue)
            {
                OpenSync(pState.Type, pState.State);
            }
        }

        protected void RaisePopupChanged(IPopupState state)
        {
            if (_popupChanged != null)
            {
                _popupChanged.Invoke(state);
            }
        }

        /// <summary>
        /// Creates instace of popup
        /// After creation popup should be added to own layer
        /// </summary>
        private PopupState Create(PopupType type)
        {
            var builderFactory = AppView.PathBuilderFactory;
            if(builderFactory == null)
            {
                Log.Error("Path builder factory is not created!");
                return null;
            }
            var builder = AppView.PathBuilderFactory.GetbPathBuilder();
            string path = builder.GetPopupPath(type);
            var resourceManager = AppView.ResourceManager;
            if(resourceManager == null)
            {
                Log.Error("Resource manager is not available!");
                return null;
            }
            GameObject prefab = resourceManager.GetResource<GameObject>(path, true);

            // isInstance is left false, so the prefab goes to View.Add with setParent true.
            GameObject result = AppViewModel.Layers.AddObject(_targetLayer, prefab);
            if (result == null)
            {
                throw new InvalidOperationException("Cannot instantiate Popup " + type);
            }

            var popup = result.GetComponent(typeof(IPopup)) as IPopup;
            if (popup == null)
            {
                throw new InvalidOperationException("Cannot find IPopup component for " + type);
            }

            var pState = new PopupState
                             {
                                 Instance = result,
                                 Popup = popup
                             };
            return pState;
        }

        /// <summary>
        /// Close all opened popups
        /// </summary>
        public void CloseAllPopups()
        {
            ClosePopups(PopupCloseMode.All);
        }

        private enum PopupCloseMode
        {
            All,
            Opened,
            Closed,
        }

        /// <summary>
        /// Unlike CloseSync, this does not replay the queue.
        /// </summary>
        private void ClosePopups(PopupCloseMode mode)
        {
            OpenedPopupType = null;
            var popupStates = new List<PopupState>(_popups.Values);
            foreach (var pState in popupStates)
            {
                bool tryClose = mode == PopupCloseMode.All ||
                                mode == PopupCloseMode.Opened && pState.Popup.IsOpened ||
                                mode == PopupCloseMode.Closed && !pState.Popup.IsOpened;
                if (!tryClose)
                {
                    continue;
                }
                if (pState.Popup.IsOpened)
                {
                    AppViewModel.Layers.DetachElementFromLayer(_targetLayer);
                }
                pState.Popup.Close();
                RaisePopupChanged(pState.Popup);
                DestroyPopup(pState);
            }

            DestroyClosedPopups();
            // Destroying only closed popups leaves the queue and its mode as they are.
            if (mode == PopupCloseMode.Closed)
            {
                return;
            }
            // Modal mode stays on only while an open modal popup remains. Otherwise the queue is
            // discarded, not replayed.
            _modalMode = _popups.Values.Any(p => p.Popup.IsOpened && p.Popup.IsModal);
            if (!_modalMode)
            {
                _modalQueue.Clear();
            }
        }

        private void DestroyClosedPopups()
        {
            if (_typesCache == null)
            {
                _typesCache = new List<int>();
            }
            else
            {
                _typesCache.Clear();
            }

            foreach (var pState in _popups.Values)
            {
                if (pState.Popup.IsOpened)
                {
                    continue;
                }
                DestroyPopup(pState);

                // The removal key comes from Popup.Type, so it must match the key the popup was
                // stored under.
                _typesCache.Add((int)pState.Popup.Type);
            }

            foreach (var t in _typesCache)
            {
                _popups.Remove(t);
            }
            _typesCache.Clear();
        }

        private void DestroyPopup(PopupState pState)
        {
            GameObject gameInstance = pState.Instance;
            if (!gameInstance)
            {
                return;
            }

            AppView.ResourceManager.Destroy(gameInstance);
        }

        private void OnSceneUnloading()
        {
            ClosePopups(PopupCloseMode.All);
            // Opens that arrive after the unload are queued until OnSceneLoaded replays them.
            _modalMode = true;
        }

        private void OnSceneLoaded()
        {
            PurgeModalQueue();
        }

        private void OnMemoryWarning()
        {
            // Only popups that are already closed are destroyed; open ones stay untouched.
            ClosePopups(PopupCloseMode.Closed);
        }

        public class PopupState
        {
            public IPopup Popup;
            public GameObject Instance;
        }

        private class PopupQueueState
        {
            public PopupType Type;
            public object State;
        }
    }
}
