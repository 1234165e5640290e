/*
 * Wraps a sequence in SmartIEnumerable, letting type inference supply T for the caller.
 */
using System.Collections.Generic;

namespace Assets.Core.Dependencies.Utility
{
    public static class SmartIEnumerable
    {
        public static SmartIEnumerable<T> Make<T>(IEnumerable<T> items)
        {
            return new SmartIEnumerable<T>(items);
        }
    }
}
