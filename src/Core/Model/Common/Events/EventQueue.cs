/*
 * Collects work posted from any thread and runs it later on whichever thread calls Dispatch. The
 * Enqueue overloads either schedule an EventNoExcept dispatch with its arguments, or wrap a plain
 * action in a try/catch that logs failures under a tag. All list access goes through one lock.
 * Dispatch swaps the whole list out and runs the batch outside the lock, so producers are never
 * blocked while actions run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;

namespace Assets.Core.Model.Common.Events
{
    public class EventQueue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        /// <summary>
        /// Pending actions in enqueue order. Dispatch replaces this list instead of clearing it.
        /// </summary>
        private List<Action> _actions = new List<Action>();

        public EventQueue()
        {
        }

        /// <summary>
        /// Runs every action queued before the swap, in order. Actions enqueued while the batch
        /// runs go into the fresh list and wait for the next Dispatch, so an action that enqueues
        /// itself again cannot loop forever within one call.
        /// </summary>
        public void Dispatch()
        {
            try
            {
                List<Action> actions;
                lock(_lock)
                {
                    if(_actions == null || _actions.Count == 0)
                        return;

                    actions = _actions;
                    _actions = new List<Action>();
                }

                // Running outside the lock lets actions call Enqueue without deadlocking.
                for (var i = 0; i < actions.Count; i++)
                {
                    var action = actions[i];
                    action();
                }
            }
            catch(Exception e)
            {
                // If an action throws, the exception is logged once and the rest of this batch is
                // not run, because the list was already swapped out. The tagged overloads and
                // EventNoExcept.Dispatch catch their own exceptions to avoid this.
                Log.Error("Dispatch", e);
            }
        }

        public void Enqueue(EventNoExcept e)
        {
            if(e == null)
                throw new ArgumentNullException("e");
			
            lock(_lock)
            {
                // Stores a method group, so the event's handlers are read when the queue runs, not
                // now.
                _actions.Add(e.Dispatch);
            }
        }

        public void Enqueue<TArg0>(EventNoExcept<TArg0> e, TArg0 arg0)
        {
            if(e == null)
                throw new ArgumentNullException("e");
			
            lock(_lock)
            {
                // arg0 is captured in the closure at enqueue time.
                _actions.Add(() => e.Dispatch(arg0));
            }
        }

        public void Enqueue<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, TArg0 arg0, TArg1 arg1)
        {
            if(e == null)
                throw new ArgumentNullException("e");
			
            lock(_lock)
            {
                _actions.Add(() => e.Dispatch(arg0, arg1));
            }
        }

        public void Enqueue(string tag, Action a)
        {
            if(a == null)
                throw new ArgumentNullException("a");
			
            lock(_lock)
            {
                // The try/catch inside the closure logs a failing action under its tag, so the
                // rest of the batch still runs.
                _actions.Add(() =>
                {
                    try
                    {
                        a();
                    }
                    catch(Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0>(string tag, Action<TArg0> a, TArg0 arg0)
        {
            if(a == null)
                throw new ArgumentNullException("a");
			
            lock(_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0);
                    }
                    catch(Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1>(string tag, Action<TArg0, TArg1> a, TArg0 arg0, TArg1 arg1)
        {
            if(a == null)
                throw new ArgumentNullException("a");
			
            lock(_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1);
                    }
                    catch(Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1, TArg2>(string tag, Action<TArg0, TArg1, TArg2> a, TArg0 arg0, TArg1 arg1, TArg2 arg2)
        {
            if(a == null)
                throw new ArgumentNullException("a");
			
            lock(_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1, arg2);
                    }
                    catch(Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1, TArg2, TArg3>(string tag, Action<TArg0, TArg1, TArg2, TArg3> a, TArg0 arg0, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            if(a == null)
                throw new ArgumentNullException("a");
			
            lock(_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1, arg2, arg3);
                    }
                    catch(Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        /// <summary>
        /// Shared by all tagged overloads. The tag is the label the caller supplied and may be
        /// null.
        /// </summary>
        private static void LogActionError(string tag, Exception e)
        {
            Log.Error(tag + ": action thrown exception - " + e.Message, e);
        }
    }
}
