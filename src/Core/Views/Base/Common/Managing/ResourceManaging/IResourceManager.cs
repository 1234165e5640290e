/*
 * Loads Unity objects by path, either synchronously or asynchronously, with optional caching and
 * singleton flags. It can also cache objects directly, release one or all cached resources, and
 * instantiate or destroy objects. Every generic method constrains TResult to UnityEngine.Object.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public interface IResourceManager
    {
        /// <summary>
        /// Loading start and finish are reported as events that carry a string.
        /// </summary>
        event Action<string> LoadingStarted;
        event Action<string> LoadingFinished;

        //loading

        TResult GetResource<TResult>(string path, bool toCache = false, bool isSingletone = false) where TResult : UnityEngine.Object;
        /// <summary>
        /// Returns an IAsyncRequest that can be polled through IsDone or yielded. The overload
        /// below takes a callback and returns nothing.
        /// </summary>
        IAsyncRequest<TResult> GetResourceAsync<TResult>(string path, bool toCache = false, bool isSingletone = false) where TResult : UnityEngine.Object;
        void GetResourceAsync<TResult>(string path, Action<TResult> callback, bool toCache = false, bool isSingletone = false) where TResult : UnityEngine.Object;

        //caching

        bool IsCached(string path);
        /// <summary>
        /// Stores an object the caller already holds under a path, with an optional singleton flag.
        /// IsCached checks a path.
        /// </summary>
        void Cache<TResult>(string path, TResult @object, bool isSingletone = false) where TResult : UnityEngine.Object;
        /// <summary>
        /// Returns a bool, as Destroy does.
        /// </summary>
        bool ReleaseResource<TResult>(TResult @object) where TResult : UnityEngine.Object;
        void ReleaseAllResources();

        //instantiation

        TResult Instantiate<TResult>(TResult @object) where TResult : UnityEngine.Object;
        bool Destroy<TResult>(TResult @object) where TResult : UnityEngine.Object;
    }
}
