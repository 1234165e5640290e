/*
 * Lock-free, copy-on-write list of handlers. The current handlers sit in one array that is never
 * modified after it is published. Add and Remove build a new array and swap it in with
 * Interlocked.CompareExchange, retrying if another thread swapped first. Readers call Get and
 * iterate that snapshot without locking, and null stands for no handlers.
 */
using System;
using System.Threading;

namespace Assets.Core.Model.Common.Events
{
    public class EventHandlerCollection<THandler>
    {
        /// <summary>
        /// Typed as object because Interlocked.CompareExchange is called on a reference field. It
        /// only ever holds a THandler[] or null, never an empty array.
        /// </summary>
        private object _handlers;

        public EventHandlerCollection()
        {
        }

        public THandler[] Get()
        {
            // The returned array is shared by all readers and must not be modified.
            return (THandler[])_handlers;
        }

        public void Add(THandler handler)
        {
            while(true)
            {
                var oldHandlers = Get();
                THandler[] newHandlers;
                if(oldHandlers == null)
                {
                    newHandlers = new[] { handler };
                }
                else
                {
                    var oldCount = oldHandlers.Length;
                    newHandlers = new THandler[oldCount + 1];
                    Array.Copy(oldHandlers, newHandlers, oldCount);
                    newHandlers[oldCount] = handler;
                }

                // The swap succeeds only if no other thread has published since oldHandlers was
                // read; otherwise the loop rebuilds from the newer array.
                if(Interlocked.CompareExchange(ref _handlers, newHandlers, oldHandlers) == oldHandlers)
                    break;
            }
        }

        /// <summary>
        /// Removes only the first handler that matches the predicate, so duplicates need one call
        /// each. If nothing matches, the collection is left unchanged.
        /// </summary>
        public void Remove(Func<THandler, bool> predicate)
        {
            while(true)
            {
                var oldHandlers = Get();
                if(oldHandlers == null)
                    break;

                var oldCount = oldHandlers.Length;
                var removeIndex = -1;
                for(var i = 0; i < oldCount; i++)
                {
                    if(predicate(oldHandlers[i]))
                    {
                        removeIndex = i;
                        break;
                    }
                }

                if(removeIndex == -1)
                    break;

                THandler[] newHandlers;
                // Removing the last handler stores null rather than an empty array, which matches
                // the null checks callers make on Get.
                if(oldCount == 1)
                {
                    newHandlers = null;
                }
                else
                {
                    var newCount = oldCount - 1;
                    newHandlers = new THandler[newCount];
                    if(removeIndex > 0)
                    {
                        Array.Copy(oldHandlers, newHandlers, removeIndex);
                    }
                    // Copies the tail over the gap. For example, with 3 handlers and removeIndex
                    // 1, index 0 is copied first, then 1 element from index 2 to index 1.
                    if(removeIndex < newCount)
                    {
                        Array.Copy(oldHandlers, removeIndex + 1, newHandlers, removeIndex, newCount - removeIndex);
                    }
                }

                if(Interlocked.CompareExchange(ref _handlers, newHandlers, oldHandlers) == oldHandlers)
                    break;
            }
        }
    }
}
