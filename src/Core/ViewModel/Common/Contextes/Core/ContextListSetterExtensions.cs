/*
 * Shortcuts for the common case where the list's element type is itself the concrete context type
 * to create. Each method wraps the list and data in a SetterAs and calls its default Set or Add,
 * so contexts are made with new and filled through ISettableContext or ISettableContext2.
 * GetSetter is the entry point for the custom creator and updater overloads.
 */
using Assets.Core.Model.Gameplay;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public static class ContextListSetterExtensions
    {
        public static void Add<TContext, TData>(this ContextList<TContext> list, System.Collections.Generic.IEnumerable<TData> data)
                where TContext : class, IContext, ISettableContext<TData>, new()
        {
            // Appends one context per item. Existing contexts are left as they are.
            list.GetSetter(data).Add<TContext>();
        }

        public static void Add<TContext, TData>(this ContextList<TContext> list, UserReadGuard user, System.Collections.Generic.IEnumerable<TData> data)
                where TContext : class, IContext, ISettableContext2<TData>, new()
        {
            list.GetSetter(data).Add<TContext>(user);
        }

        public static void Set<TContext, TData>(this ContextList<TContext> list, System.Collections.Generic.IEnumerable<TData> data)
                where TContext : class, IContext, ISettableContext<TData>, new()
        {
            // Replaces the list contents by position. Null data clears the list.
            list.GetSetter(data).Set<TContext>();
        }

        public static void Set<TContext, TData>(this ContextList<TContext> list, UserReadGuard user, System.Collections.Generic.IEnumerable<TData> data)
                where TContext : class, IContext, ISettableContext2<TData>, new()
        {
            list.GetSetter(data).Set<TContext>(user);
        }

        /// <summary>
        /// Returns a value-type wrapper. Nothing runs until one of its Set or Add methods is
        /// called.
        /// </summary>
        public static ContextList<TContext>.SetterAs<TData> GetSetter<TContext, TData>(this ContextList<TContext> list, 
                                                                                       System.Collections.Generic.IEnumerable<TData> data)
                where TContext : class, IContext
        {
            return new ContextList<TContext>.SetterAs<TData>(list, data);
        }
    }
}
