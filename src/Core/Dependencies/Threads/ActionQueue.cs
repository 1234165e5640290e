/*
 * Buffers deferred work across threads: any thread adds callbacks with Enqueue, and a consumer
 * runs them in insertion order with Dispatch. Each Enqueue overload captures its arguments and
 * wraps the call in a try/catch that logs failures under the caller's tag, so one failing action
 * does not stop the rest. Dispatch swaps the list out under the lock and runs the detached batch
 * outside it.
 */
#region

using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;

#endregion

namespace Assets.Core.Dependencies.Threads
{
    public class ActionQueue
    {
        #region Fields & Init

        /// <summary>
        /// Guards _actions. The swap in Dispatch and every Add take it.
        /// </summary>
        private readonly object _lock = new object();
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActionQueue));
        private List<Action> _actions = new List<Action>();

        #endregion


        /// <summary>
        /// Holding the lock, it takes the whole pending list and puts a fresh one in its place,
        /// then runs the detached batch without the lock. Actions enqueued while the batch runs,
        /// including by the actions themselves, go into the new list and run on the next Dispatch,
        /// not this one. Other threads can keep enqueueing without waiting for the batch to finish.
        /// </summary>
        public void Dispatch()
        {
            try
            {
                List<Action> localActions;

                lock (_lock)
                {
                    if (_actions == null || _actions.Count == 0) return;

                    localActions = _actions;
                    _actions = new List<Action>();
                }
                
                for (int i = 0; i < localActions.Count; i++)
                {
                    Action action = localActions[i];
                    // Each stored action is an Enqueue wrapper that already catches and logs an
                    // exception from the wrapped call.
                    action.Invoke();
                }
            }
            catch (Exception e)
            {
                Log.Error("Dispatch", e);
            }
        }

        /// <summary>
        /// A null action is rejected on the enqueuing thread, at enqueue time rather than at
        /// dispatch. The tag only labels log messages.
        /// </summary>
        public void Enqueue(string tag, Action a)
        {
            if (a == null) throw new ArgumentNullException("a");

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        /// <summary>
        /// Arguments are captured at enqueue time, so Enqueue("t", f, 5) runs f(5) on the next
        /// Dispatch. Objects passed by reference are shared, so their state is read when the action
        /// runs.
        /// </summary>
        public void Enqueue<TArg0>(string tag, Action<TArg0> a, TArg0 arg0)
        {
            if (a == null) throw new ArgumentNullException("a");

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1>(string tag, Action<TArg0, TArg1> a, TArg0 arg0, TArg1 arg1)
        {
            if (a == null) throw new ArgumentNullException("a");

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1, TArg2>(string tag, Action<TArg0, TArg1, TArg2> a, TArg0 arg0, TArg1 arg1,
            TArg2 arg2)
        {
            if (a == null) throw new ArgumentNullException("a");

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1, arg2);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1, TArg2, TArg3>(string tag, Action<TArg0, TArg1, TArg2, TArg3> a,
            TArg0 arg0, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            if (a == null) throw new ArgumentNullException("a");

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1, arg2, arg3);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        /// <summary>
        /// Logs "tag: action thrown exception - message" with the exception attached.
        /// </summary>
        private static void LogActionError(string tag, Exception e)
        {
            Log.Error(string.Format("{0}: action thrown exception - {1}", tag, e.Message), e);
        }
    }
}
