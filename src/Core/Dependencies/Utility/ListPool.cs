using System.Collections.Generic;

namespace Assets.Core.Dependencies.Utility
{
    /// <summary>
    /// Shared pool of temporary lists; a released list comes back empty.
    /// </summary>
    public static class ListPool<T>
    {
        private static readonly ObjectPool<List<T>> Pool = new ObjectPool<List<T>>(null, list => list.Clear(), null, () => new List<T>());

        public static List<T> Get()
        {
            return Pool.Get();
        }

        public static void Release(List<T> list)
        {
            Pool.Release(list);
        }
    }
}
