using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Dependencies.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A null sequence enumerates as an empty one.
        /// </summary>
        public static IEnumerable<T> Safe<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
