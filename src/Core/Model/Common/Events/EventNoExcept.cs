/*
 * Events whose handlers are isolated from one another: each handler call is wrapped so that an
 * exception is logged with the event and handler tags, and the remaining handlers still run. Three
 * sealed variants take zero, one or two arguments and store action-tag pairs in a lock-free
 * EventHandlerCollection. Subscribe and Unsubscribe may be called from any thread. Dispatch runs
 * the handlers immediately on the calling thread, while Enqueue defers the dispatch to the main
 * thread's EventQueue.
 */
using System;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Model.Common.Events
{
    public abstract class EventNoExceptBase
    {
        private static readonly ILog Log = LogManager.GetLogger("EventNoExcept");

        /// <summary>
        /// Name of the event, used as the prefix of error log lines.
        /// </summary>
        public readonly string Tag;

        protected EventNoExceptBase(string tag)
        {
            Tag = tag;
        }

        protected void LogCall(string handlerTag, object action)
        {
        }

        protected void LogError(string handlerTag, Exception e)
        {
            Log.Error(Tag + ": handler " + handlerTag + " thrown exception - " + e.Message, e);
        }
    }

    public sealed class EventNoExcept : EventNoExceptBase
    {
        /// <summary>
        /// Pairs the callback with an optional tag that identifies it in logs.
        /// </summary>
        private struct Handler
        {
	        public Action Action;
            public string Tag;
        }

        private readonly EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null)
            : base(tag)
        {
        }

        /// <summary>
        /// The same action can be subscribed more than once, and it then runs once per
        /// subscription.
        /// </summary>
        public void Subscribe(Action action, string tag = null)
        {
            _handlers.Add(new Handler { Action = action, Tag = tag });
        }

        public void Unsubscribe(Action action)
        {
            // Removes only the first entry whose delegate equals action. Delegate equality
            // compares target and method, so unsubscribing needs a delegate with the same target
            // and method as the one that was subscribed.
            _handlers.Remove(h =>
            {
	            return h.Action == action;
            });
        }

        public void Enqueue()
        {
            // With no subscribers nothing is queued. Handlers added after a successful Enqueue
            // still run, because Dispatch reads the list only when it executes.
            if(_handlers.Get() == null)
                return;

            var eventQueue = AppModel.MainThread.EventQueue;
            // When there is no main-thread queue, the event is dropped without any notice.
            if(eventQueue == null)
                return;

            eventQueue.Enqueue(this);
        }

        public void Dispatch()
        {
            // Works on a snapshot, so handlers subscribed or removed during dispatch only affect
            // later dispatches.
            var handlers = _handlers.Get();
            if(handlers == null)
                return;
			
            for (var i = 0; i < handlers.Length; i++)
            {
                var handler = handlers[i];
                try
                {
                    LogCall(handler.Tag, handler.Action);
                    handler.Action();
                }
                catch(Exception e)
                {
                    // Catching here keeps one failing subscriber from stopping the others and
                    // keeps the exception from reaching the EventQueue batch.
                    LogError(handler.Tag, e);
                }
            }
        }
    }

    public sealed class EventNoExcept<TArg0> : EventNoExceptBase
    {
        public struct Handler
        {
            public Action<TArg0> Action;
            public string Tag;
        }

        private readonly EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null)
            : base(tag)
        {
        }

        public void Subscribe(Action<TArg0> action, string tag = null)
        {
            _handlers.Add(new Handler { Action = action, Tag = tag });
        }

        public void Unsubscribe(Action<TArg0> action)
        {
            _handlers.Remove(h =>
            {
	            return h.Action == action;
            });
        }

        /// <summary>
        /// The argument is captured now and passed to every handler when the queue runs.
        /// </summary>
        public void Enqueue(TArg0 arg0)
        {
			if(_handlers.Get() == null)
                return;

			var eventQueue = AppModel.MainThread.EventQueue;
			if(eventQueue == null)
                return;

            eventQueue.Enqueue(this, arg0);
        }

        public void Dispatch(TArg0 arg0)
        {
            var handlers = _handlers.Get();
            if (handlers == null)
                return;

            for (var i = 0; i < handlers.Length; i++)
            {
                var handler = handlers[i];
                try
                {
                    LogCall(handler.Tag, handler.Action);
                    handler.Action(arg0);
                }
                catch (Exception e)
                {
                    LogError(handler.Tag, e);
                }
            }
        }
    }

    public sealed class EventNoExcept<TArg0, TArg1> : EventNoExceptBase
    {
        private struct Handler
        {
            public Action<TArg0, TArg1> Action;
            public string Tag;
        }

        private readonly EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null)
            : base(tag)
        {
        }

        public void Subscribe(Action<TArg0, TArg1> action, string tag = null)
        {
            _handlers.Add(new Handler { Action = action, Tag = tag });
        }

        public void Unsubscribe(Action<TArg0, TArg1> action)
        {
            _handlers.Remove(h =>
            {
	            return h.Action == action;
            });
        }

        public void Enqueue(TArg0 arg0, TArg1 arg1)
        {
			if(_handlers.Get() == null)
                return;

			var eventQueue = AppModel.MainThread.EventQueue;
			if(eventQueue == null)
                return;

            // Both arguments are captured at enqueue time, not read again when the queue runs.
            eventQueue.Enqueue(this, arg0, arg1);
        }

        public void Dispatch(TArg0 arg0, TArg1 arg1)
        {
            var handlers = _handlers.Get();
            if (handlers == null)
                return;

            for (var i = 0; i < handlers.Length; i++)
            {
                var handler = handlers[i];
                try
                {
                    LogCall(handler.Tag, handler.Action);
                    handler.Action(arg0, arg1);
                }
                catch (Exception e)
                {
                    LogError(handler.Tag, e);
                }
            }
        }
    }
}
