/*
 * Lets code subscribe plain callbacks to pointer click, down and up events on this object.
 * Callbacks are stored per EventTriggerType in registration order. Each Unity pointer handler runs
 * the list for its own type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common
{
    public class UUICustomEventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        private readonly Dictionary<int, List<Action>> _subscribers = new Dictionary<int, List<Action>>();

        public void RegisterEventCallback(EventTriggerType type, Action callback)
        {
            int callId = (int) type;

            // Duplicate registrations are kept, so a callback added twice runs twice.
            if (_subscribers.ContainsKey(callId))
            {
                _subscribers[callId].Add(callback);
            }
            else
            {
                _subscribers.Add(callId, new List<Action>() {callback});
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A release that ends a drag does not count as a click.
            if (eventData.dragging)
            {
                return;
            }

            List<Action> actions;
            if (_subscribers.TryGetValue((int) EventTriggerType.PointerClick, out actions))
            {
                InvokeCallbacks(actions);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            List<Action> actions;
            if (_subscribers.TryGetValue((int) EventTriggerType.PointerDown, out actions))
            {
                InvokeCallbacks(actions);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            List<Action> actions;
            if (_subscribers.TryGetValue((int)EventTriggerType.PointerUp, out actions))
            {
                InvokeCallbacks(actions);
            }
        }

        /// <summary>
        /// An exception from one callback propagates, and the later callbacks in the list do not
        /// run.
        /// </summary>
        private void InvokeCallbacks(IEnumerable<Action> callbacks)
        {
            foreach (var callback in callbacks)
                callback();
        }

        protected void Destroy()
        {
            ClearSubscribers();
        }

        private void ClearSubscribers()
        {
            // Keys are copied to an array first because a Dictionary cannot be changed while its
            // key collection is being enumerated.
            var keys = _subscribers.Keys.ToArray();
            for (var i = 0; i < keys.Length; i++)
                _subscribers.Remove(keys[i]);
        }
    }
}
