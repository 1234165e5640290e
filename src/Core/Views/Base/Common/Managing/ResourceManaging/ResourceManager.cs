/*
 * Wraps Resources.Load with a cache keyed by path and with events raised around each load.
 * GetResource is the one loading path. Both GetResourceAsync overloads call it synchronously and
 * hand the result back before they return, one of them through a request that is already done.
 * Objects enter the cache when they are loaded with toCache or isSingletone, or through Cache.
 * They leave it through ReleaseResource or ReleaseAllResources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    /// <summary>
    /// Loads objects from the application's resources by path, keeps the ones asked to be cached,
    /// and instantiates and destroys objects for the views.
    /// </summary>
    public class ResourceManager : MonoBehaviour, IResourceManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public event Action<string> LoadingStarted;
        public event Action<string> LoadingFinished;

        /// <summary>
        /// A cached object is returned as it is; otherwise the object is loaded, and kept when
        /// toCache or isSingletone is set. Null, with an error logged, when nothing is at path.
        /// </summary>
        public TResult GetResource<TResult>(string path, bool toCache = false, bool isSingletone = false) where TResult : Object
        {
            Object cached;
            // The cached != null test uses Unity's comparison, so an entry whose object was
            // destroyed counts as a miss and the path is loaded again. A cached object of another
            // type gives null, because the path alone is the key.
            if (_cache.TryGetValue(path, out cached) && cached != null)
            {
                return cached as TResult;
            }

            // The two events bracket only a real load, so a cache hit raises neither of them.
            Raise(LoadingStarted, path);
            var result = Resources.Load<TResult>(path);
            Raise(LoadingFinished, path);

            // A failed load is not cached, so the next call for that path tries to load it again.
            if (result == null)
            {
                Log.ErrorFormat("Resource not found: {0}", path);
                return null;
            }

            // Either flag keeps the result under its path and replaces any earlier entry there.
            if (toCache || isSingletone)
            {
                _cache[path] = result;
            }
            return result;
        }

        public IAsyncRequest<TResult> GetResourceAsync<TResult>(string path, bool toCache = false, bool isSingletone = false) where TResult : Object
        {
            // The load happens here, before the request is returned, and the request only carries
            // the result.
            return new LoadedRequest<TResult>(GetResource<TResult>(path, toCache, isSingletone));
        }

        public void GetResourceAsync<TResult>(string path, Action<TResult> callback, bool toCache = false, bool isSingletone = false) where TResult : Object
        {
            // The callback runs before this method returns, and it gets null when the load failed.
            var result = GetResource<TResult>(path, toCache, isSingletone);
            if (callback != null)
            {
                callback(result);
            }
        }

        public bool IsCached(string path)
        {
            Object cached;
            return _cache.TryGetValue(path, out cached) && cached != null;
        }

        public void Cache<TResult>(string path, TResult @object, bool isSingletone = false) where TResult : Object
        {
            _cache[path] = @object;
        }

        public bool ReleaseResource<TResult>(TResult @object) where TResult : Object
        {
            // One object can be stored under several paths, and each of them is removed. The keys
            // are copied into a list first because a dictionary can't be changed while it is being
            // enumerated. The result tells whether any entry was removed.
            var paths = _cache.Where(pair => pair.Value == @object).Select(pair => pair.Key).ToList();
            foreach (var path in paths)
            {
                _cache.Remove(path);
            }
            return paths.Count > 0;
        }

        public void ReleaseAllResources()
        {
            _cache.Clear();
        }

        public new TResult Instantiate<TResult>(TResult @object) where TResult : Object
        {
            // The new modifier hides the inherited static Instantiate. A null or destroyed source
            // returns null and never reaches Object.Instantiate.
            return @object == null ? null : Object.Instantiate(@object);
        }

        public bool Destroy<TResult>(TResult @object) where TResult : Object
        {
            if (@object == null)
            {
                return false;
            }

            // Object.Destroy takes effect at the end of the frame, so true means only that
            // destruction was requested. Cache entries for the object stay until they are
            // released, and until then they read as misses through the null checks above.
            Object.Destroy(@object);
            return true;
        }

        private static void Raise(Action<string> action, string path)
        {
            if (action != null)
            {
                action(path);
            }
        }

        /// <summary>
        /// A request whose result is already there.
        /// </summary>
        private class LoadedRequest<TResult> : IAsyncRequest<TResult>
        {
            private readonly TResult _result;

            public LoadedRequest(TResult result)
            {
                _result = result;
            }

            public bool IsDone
            {
                get { return true; }
            }

            public object Current
            {
                get { return null; }
            }

            public TResult TryGetResultSync()
            {
                return _result;
            }

            /// <summary>
            /// The callback runs synchronously with the stored result, which is null when the load
            /// failed.
            /// </summary>
            public void GetResultAsync(Action<TResult> callback)
            {
                if (callback != null)
                {
                    callback(_result);
                }
            }

            /// <summary>
            /// As an enumerator the request ends at once, and IsDone is true from the start, so a
            /// caller waiting on it never waits.
            /// </summary>
            public bool MoveNext()
            {
                return false;
            }

            public void Reset()
            {
            }
        }
    }
}
