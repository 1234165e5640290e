/*
 * Opens and closes popups on a single target layer, building each popup from a resource the first
 * time its type is opened and keeping it in a dictionary keyed by type. Open, Close and TryCancel
 * run their Sync versions on the next frame through AppViewModel.CallOnNextFrame. While a modal
 * popup is open, and between scene unload and load, open requests are queued and replayed in order
 * when the modal closes or the scene finishes loading. Opening and closing also attach and detach
 * an element on the target layer through AppView.Layers, so the layer's active count follows the
 * popups. Closed popups are destroyed after each close while DisableCache is set, on memory
 * warnings, and when all popups are closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Managing.ResourceManaging;
using Assets.Core.Model.Utils;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public class PopupManager : IPopupManager
    {
        public PopupManager(LayerId targetLayer)
        {
            m_TargetLayer = targetLayer;
            OpenedPopupType = null;
            // All three handlers are static subscriptions on AppViewModel that tie this manager to
            // scene and memory events.
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            AppViewModel.OnMemoryWarning += OnMemoryWarning;
            AppViewModel.OnSceneLoaded += OnSceneLoaded;
        }

        public event Action<IPopupState> PopupChanged
        {
            add { lock (this) { m_PopupChanged += value; } }
            remove { lock (this) { m_PopupChanged -= value; } }
        }

        /// <summary>
        /// Set to the type each time OpenSync runs outside modal queueing, and cleared by any
        /// close, whatever type is closed.
        /// </summary>
        public PopupType? OpenedPopupType { get; private set; }

        public void Open(PopupType type, object state = null)
        {
            // Only the request is scheduled here; creation, queueing and layer updates happen in
            // OpenSync on the next frame.
            AppViewModel.CallOnNextFrame(OpenSync, type, state, "Popups.Open");
        }

        public void Close(PopupType type)
        {
            AppViewModel.CallOnNextFrame(CloseSync, type, "Popups.Close");
        }

        public void TryCancel(PopupType type)
        {
            AppViewModel.CallOnNextFrame(TryCancelSync, type, "Popups.TryCancel");
        }

        public void OpenSync(PopupType type, object state = null)
        {
            // The state object is kept with the queued request, so the replay passes the same
            // object to the popup.
            if (m_ModalMode)
            {
                m_ModalQueue.Add(new PopupQueueState { Type = type, State = state });
                return;
            }

            OpenedPopupType = type;

            PopupState pState;
            if (!m_Popups.TryGetValue(type, out pState))
            {
                // Create can return null when a service is missing; the open is then skipped.
                pState = Create(type);
                if (pState == null)
                    return;
                m_Popups[type] = pState;
            }

            // From here on, later OpenSync calls are queued until a modal popup is closed through
            // CloseSync.
            if (pState.Popup.IsModal)
                m_ModalMode = true;

            // Reopening a popup that is already open calls Open again with the new state but
            // attaches nothing to the layer.
            var wasOpened = pState.Popup.IsOpened;
            pState.Popup.Open(state, CloseCallback);

            // Each open of a closed popup adds one element to the layer, and each close of a known
            // type takes one away.
            if (!wasOpened)
                AppView.Layers.AttachElementToLayer(m_TargetLayer);
            RaisePopupChanged(pState.Popup);
        }

        public void CloseSync(PopupType type)
        {
            // Only closing a modal popup replays the queue. A type that was never created closes
            // nothing, yet still clears OpenedPopupType.
            bool purge = false;
            OpenedPopupType = null;

            PopupState pState;
            if (m_Popups.TryGetValue(type, out pState))
            {
                pState.Popup.Close();
                if (pState.Popup.IsModal)
                    purge = true;

                RaisePopupChanged(pState.Popup);
                AppView.Layers.DetachElementFromLayer(m_TargetLayer);
            }

            if (m_ModalMode && purge)
                PurgeModalQueue();

            // While DisableCache is true, every closed popup is destroyed and removed here, so its
            // next open loads it again from the resource.
            if (DisableCache)
                DestroyClosedPopups();
        }

        public void TryCancelSync(PopupType type)
        {
            PopupState pState;
            if (m_Popups.TryGetValue(type, out pState))
            {
                // Types that were never created are ignored.
                pState.Popup.TryCancel();
                RaisePopupChanged(pState.Popup);
            }
        }

        /// <summary>
        /// Passed to each popup on Open; the sync flag chooses between closing right away and
        /// closing on the next frame.
        /// </summary>
        private void CloseCallback(PopupType type, bool sync)
        {
            if (sync)
                CloseSync(type);
            else
                Close(type);
        }

        private void PurgeModalQueue()
        {
            // The mode is cleared first so replayed requests can open. If a replayed popup is
            // modal, it turns the mode on again, and the rest of the copied list is queued again:
            // with a queue of a modal A and then B, A opens and B waits.
            m_ModalMode = false;

            // The queue is copied because OpenSync can add to m_ModalQueue while the replay runs.
            var last = new List<PopupQueueState>(m_ModalQueue);
            m_ModalQueue.Clear();

            foreach (var state in last)
                OpenSync(state.Type, state.State);
        }

        protected void RaisePopupChanged(IPopupState state)
        {
            if (m_PopupChanged != null)
                m_PopupChanged(state);
        }

        #region Private

        private enum PopupCloseMode
        {
            All,
            Opened,
            Closed
        }

        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds one instance per popup type; opening a type again reuses its entry.
        /// </summary>
        private readonly Dictionary<PopupType, PopupState> m_Popups = new Dictionary<PopupType, PopupState>();
        private readonly LayerId m_TargetLayer;

        //for cache turn off code
        public static bool DisableCache = true;

        //for cache turn off code
        private List<PopupType> m_TypesCache;

        private Action<IPopupState> m_PopupChanged;

        private bool m_ModalMode;
        private readonly List<PopupQueueState> m_ModalQueue = new List<PopupQueueState>();

        /// <summary>
        /// Missing services make Create log and return null, but a failed instantiation or a
        /// missing IPopup component throws instead.
        /// </summary>
        private PopupState Create(PopupType type)
        {
            var pathBuilderFactory = AppView.PathBuilderFactory;
            if (pathBuilderFactory == null)
            {
                Log.Error("Path builder factory is not created!");
                return null;
            }

            var pathBuilder = AppView.PathBuilderFactory.GetbPathBuilder();
            var path = pathBuilder.GetPopupPath(type);

            var resourceManager = AppView.ResourceManager;
            if (resourceManager == null)
            {
                Log.Error("Resource manager is not available!");
                return null;
            }

            var template = resourceManager.GetResource<GameObject>(path);

            // AddObject is called with isInstance left false and places the object under the layer
            // root at that layer's depth.
            var obj = AppView.Layers.AddObject(m_TargetLayer, template);
            if (obj == null)
                throw new InvalidOperationException("Cannot instantiate Popup " + type);

            var popupComp = (IPopup)obj.GetComponent(typeof(IPopup));
            if (popupComp == null)
                throw new InvalidOperationException("Cannot find IPopup component for " + type);

            return new PopupState { Instance = obj, Popup = popupComp };
        }

        public void CloseAllPopups()
        {
            ClosePopups(PopupCloseMode.All);
        }

        private void ClosePopups(PopupCloseMode mode)
        {
            OpenedPopupType = null;

            // Loops over a copy, so changes made to m_Popups while popups are closing do not
            // affect the loop.
            var currList = new List<PopupState>(m_Popups.Values);
            foreach (var pState in currList)
            {
                var fit = false;
                switch (mode)
                {
                    case PopupCloseMode.All:
                        fit = true;
                        break;
                    case PopupCloseMode.Opened:
                        fit = pState.Popup.IsOpened;
                        break;
                    case PopupCloseMode.Closed:
                        fit = !pState.Popup.IsOpened;
                        break;
                }
                if (!fit)
                    continue;

                // Open popups are detached from the layer before closing.
                if (pState.Popup.IsOpened)
                    AppView.Layers.DetachElementFromLayer(m_TargetLayer);
                pState.Popup.Close();
                RaisePopupChanged(pState.Popup);

                // The instance is destroyed here, but the dictionary entry stays until
                // DestroyClosedPopups removes the closed ones after the loop.
                DestroyPopup(pState);
            }

            DestroyClosedPopups();

            // A modal popup that stays open keeps the queue; otherwise the pending requests are
            // dropped.
            // Destroying only closed popups leaves the queue and its mode as they are.
            if (mode == PopupCloseMode.Closed)
                return;
            m_ModalMode = m_Popups.Values.Any(p => p.Popup.IsOpened && p.Popup.IsModal);
            if (!m_ModalMode)
                m_ModalQueue.Clear();
        }

        private void DestroyClosedPopups()
        {
            if (m_TypesCache == null)
                m_TypesCache = new List<PopupType>();
            else
                m_TypesCache.Clear();

            foreach (var pState in m_Popups.Values)
            {
                if (pState.Popup.IsOpened) 
                    continue;

                DestroyPopup(pState);
                // The key comes from the popup's own Type property, not from the dictionary key.
                m_TypesCache.Add(pState.Popup.Type);
            }

            foreach (var type in m_TypesCache)
                m_Popups.Remove(type);

            m_TypesCache.Clear();
        }

        private void DestroyPopup(PopupState pState)
        {
            var obj = pState.Instance;
            // Unity's null check skips instances that were already destroyed.
            if (!obj)
                return;

            AppView.ResourceManager.Destroy(obj);
        }

        /// <summary>
        /// Обработчик выгрузки сцены (перехода на другую сцену).
        /// </summary>
        private void OnSceneUnloading()
        {
            // Closing with All leaves no modal open, so the queue is emptied before queueing is
            // turned back on.
            ClosePopups(PopupCloseMode.All);
            //до загрузки новой сцены открываемые попапы ставятся в очередь.
            m_ModalMode = true;
        }

        /// <summary>
        /// Обработчик загрузки сцены.
        /// </summary>
        private void OnSceneLoaded()
        {
            // The queue built up while the scene loaded is replayed, and queueing ends unless a
            // replayed popup is modal.
            PurgeModalQueue();
        }

        #endregion

        #region Close on memory warning

        private void OnMemoryWarning()
        {
            // Only closed popups are destroyed; open popups stay on screen.
            ClosePopups(PopupCloseMode.Closed);
        }

        #endregion

        /// <summary>
        /// Links a popup's IPopup component to the GameObject that is destroyed along with it.
        /// </summary>
        public class PopupState
        {
            public IPopup Popup;
            public GameObject Instance;
        }

        /// <summary>
        /// An open request saved during modal mode, keeping the state to pass on replay.
        /// </summary>
        private class PopupQueueState
        {
            public PopupType Type;
            public object State;
        }
    }
}
