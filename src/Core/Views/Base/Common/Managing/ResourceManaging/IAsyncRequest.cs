/*
 * Resource request that is also an IEnumerator, so a Unity coroutine can yield it. It exposes
 * IsDone, a synchronous getter and a callback-based getter.
 */
using System;
using System.Collections;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public interface IAsyncRequest<TResult> : IEnumerator
    {
        bool IsDone { get; }
        /// <summary>Throws exceptions</summary>
        TResult TryGetResultSync();

        /// <summary>
        /// Callback alternative to TryGetResultSync; it returns nothing directly.
        /// </summary>
        void GetResultAsync(Action<TResult> callback);
    }
}
