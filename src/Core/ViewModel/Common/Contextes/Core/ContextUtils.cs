/*
 * Factories that create a context with new T and then call its Set with a value, an index, or a
 * UserReadGuard plus either. The MakeByIndex iterators yield items for indices 0..count-1.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	public static class ContextUtils
	{
		public static T Make<T, TV>(TV value) where T : Context, ISettableContext<TV>, new()
		{
			var item = new T();
			item.Set(value);
			return item;
		}

		public static T Make<T, TV>(UserReadGuard user, TV value) where T : SimpleContext, ISettableContext2<TV>, new()
		{
			var item = new T();
			item.Set(user, value);
			return item;
		}

        public static IEnumerable<T> MakeByIndex<T>(int count)
            where T : Context, ISettableContext<int>, new()
        {
            // Because of yield return, nothing is built until enumeration, and each new
            // enumeration builds fresh items; a count of zero or less yields none.
            for ( int i = 0; i < count; i++ )
                yield return Make<T>( i );
        }

		public static IEnumerable<T> MakeByIndex<T>(UserReadGuard user, int count)
			where T : Context, ISettableContext2<int>, new()
		{
			for(int i = 0; i < count; i++)
				yield return Make<T>( user, i );
		}

		public static T Make<T>(int index)
			where T : Context, ISettableContext<int>, new()
		{
			var item = new T();
			item.Set(index);
			return item;
		}

		public static T Make<T>(UserReadGuard user, int index)
			where T : Context, ISettableContext2<int>, new()
		{
		    var item = new T();
			item.Set(user, index);
			return item;
		}
	}
}
