/*
 * Lets other components subscribe to this object's drag events by EventTriggerType without
 * implementing the handler interfaces themselves. The event system calls OnBeginDrag, OnDrag and
 * OnEndDrag, and each runs the callbacks registered under BeginDrag, Drag or EndDrag in
 * registration order. Callbacks stored under other types are kept but never called here. There is
 * no way to remove a single callback; Destroy drops every list at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common
{
    public class UUIDragEventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Holds one list per event type, created on the first registration for that type.
        /// </summary>
        private readonly Dictionary<EventTriggerType, List<Action<PointerEventData>>> _subscribers =
            new Dictionary<EventTriggerType, List<Action<PointerEventData>>>();


        public void RegisterEventCallback(EventTriggerType type, Action<PointerEventData> callback)
        {
            if (_subscribers.ContainsKey(type))
            {
                // A callback registered twice is kept twice and runs twice per event.
                _subscribers[type].Add(callback);
            }
            else
            {
                _subscribers.Add(type, new List<Action<PointerEventData>> {callback});
            }
        }

        #region Implementation of IBeginDragHandler

        public void OnBeginDrag(PointerEventData eventData)
        {
            List<Action<PointerEventData>> callbacks = null;
            if (_subscribers.TryGetValue(EventTriggerType.BeginDrag, out callbacks))
            {
                InvokeCallbacks(callbacks, eventData);
            }
        }

        #endregion

        #region Implementation of IEndDragHandler

        public void OnEndDrag(PointerEventData eventData)
        {
            List<Action<PointerEventData>> callbacks = null;
            if (_subscribers.TryGetValue(EventTriggerType.EndDrag, out callbacks))
            {
                InvokeCallbacks(callbacks, eventData);
            }
        }

        #endregion

        #region Implementation of IDragHandler

        /// <summary>
        ///     Called by a BaseInputModule when a drag has been detected.
        /// </summary>
        /// <param name="eventData"></param>
        public void OnDrag(PointerEventData eventData)
        {
            List<Action<PointerEventData>> callbacks = null;
            if (_subscribers.TryGetValue(EventTriggerType.Drag, out callbacks))
            {
                InvokeCallbacks(callbacks, eventData);
            }
        }

        #endregion

        private void InvokeCallbacks(IEnumerable<Action<PointerEventData>> callbacks, PointerEventData eventData)
        {
            // Callbacks must not register under the type being dispatched, because adding to the
            // list while it is enumerated throws.
            foreach (var item in callbacks)
            {
                item(eventData);
            }
        }

        protected void Destroy()
        {
            ClearSubscribers();
        }

        private void ClearSubscribers()
        {
            // Keys are copied first because removing entries while enumerating the dictionary's
            // key collection would throw.
            var keys = _subscribers.Keys.ToArray();
            for (var i = 0; i < keys.Length; i++)
                _subscribers.Remove(keys[i]);
        }
    }
}
