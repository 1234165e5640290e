/*
 * Extension methods that fill a Collection<T> of contexts from raw values, a count or two
 * sequences. Each overload builds its items through the ContextUtils factories (new T, then Set
 * with the value) and hands the resulting sequence to collection.Set. The UserReadGuard overloads
 * pass the guard into every item's Set call. The Set2 overloads instead hand the collection one
 * setter function per value, and each setter fills in an existing item or creates one. A null
 * input sequence reaches collection.Set as null, not as an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// Example: if you need to init collection of IsNewSet variables (each result is "ISNew = true"):
	/// collection.Set(5, () => new IsNew() {Property.Set(true)} );
	/// </summary>
	public static class CollectionUtils
	{
		/// <summary>
		/// Appends a single item created by ContextUtils.Make, so the new T has already been given
		/// the value when it is added.
		/// </summary>
		public static void Add<T, TV>(this Collection<T> collection, TV value)
			where T : Context, ISettableContext<TV>, new()
		{
			collection.Add(ContextUtils.Make<T, TV>( value ));
		}

		/// <summary>
		/// MakeByIndex is an iterator, so the items for indices 0..count-1 are only built when
		/// collection.Set enumerates the sequence.
		/// </summary>
		public static void SetByIndex<T>(this Collection<T> collection, int count)
			where T : Context, ISettableContext<int>, new()
		{
			collection.Set(ContextUtils.MakeByIndex<T>( count ));
		}

		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values)
			where T : Context, ISettableContext<TV>, new()
		{
			Set(collection, values, ContextUtils.Make<T, TV>);
		}

		/// <summary>
		/// The collection stays typed as T, but every item is created as the derived type TD.
		/// </summary>
		public static void Set<T, TD, TV>(this Collection<T> collection, IEnumerable<TV> values)
			where T : Context, ISettableContext<TV>, new()
			where TD : T, new()
		{
			Set(collection, values, ContextUtils.Make<TD, TV>);
		}

		/// <summary>
		/// T must accept both value types; items from values1 come before items from values2.
		/// </summary>
		public static void Set<T, TV1, TV2>(this Collection<T> collection, IEnumerable<TV1> values1, IEnumerable<TV2> values2)
			where T : Context, ISettableContext<TV1>, ISettableContext<TV2>, new()
		{
			Set(collection, values1, values2, ContextUtils.Make<T, TV1>, ContextUtils.Make<T, TV2>);
		}

		public static void Add<T, TV>(this Collection<T> collection, UserReadGuard user, TV value)
			where T : SimpleContext, ISettableContext2<TV>, new()
		{
			collection.Add(ContextUtils.Make<T, TV>( user, value ));
		}

		public static void SetByIndex<T>(this Collection<T> collection, UserReadGuard user, int count)
			where T : SimpleContext, ISettableContext2<int>, new()
		{
			collection.Set(ContextUtils.MakeByIndex<T>( user, count ));
		}

		public static void Set<T, TV>(this Collection<T> collection, UserReadGuard user, IEnumerable<TV> values)
			where T : SimpleContext, ISettableContext2<TV>, new()
		{
			Set(collection, values, v => ContextUtils.Make<T, TV>( user, v ));
		}

		public static void Set<T, TV1, TV2>(this Collection<T> collection, UserReadGuard user, IEnumerable<TV1> values1, IEnumerable<TV2> values2)
			where T : SimpleContext, ISettableContext2<TV1>, ISettableContext2<TV2>, new()
		{
			Set(collection, values1, values2, v => ContextUtils.Make<T, TV1>( user, v ), v => ContextUtils.Make<T, TV2>( user, v ));
		}

		/// <summary>
		/// Items are built eagerly into an array, with make called once per slot. A count of 0
		/// gives an empty array, and a negative count makes the array allocation throw
		/// OverflowException.
		/// </summary>
		public static void Set<T>(this Collection<T> collection, int count, Func<T> make)
			where T : Context
		{
			var items = new T[count];
			for(int i = 0; i < count; i++)
			{
				items[i] = make();
			}

			collection.Set(items);
		}

		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values, Func<TV, T> make)
			where T : Context
		{
			// Select is lazy, so make runs only when collection.Set enumerates the items.
			IEnumerable<T> items = values != null ? values.Select(make) : null;
			collection.Set(items);
		}

		/// <summary>
		/// This uses the indexed Select, so make also gets each value's position: values {a, b}
		/// give make(a, 0) and make(b, 1).
		/// </summary>
		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values, Func<TV, int, T> make)
			where T : Context
		{
			IEnumerable<T> items = values != null ? values.Select(make) : null;
			collection.Set(items);
		}

		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values1, IEnumerable<TV> values2, Func<TV, T> make)
			where T : Context
		{
			IEnumerable<T> items;
			// With one side null, only the other side is used. For example, values1 null and
			// values2 {x} give one item, and both null give null. Concatenating before Select
			// means one factory covers both halves.
			if(values1 == null)
			{
				items = values2 != null ? values2.Select(make) : null;
			}
			else
			{
				items = values2 != null ? values1.Concat( values2 ).Select( make ) : values1.Select( make );
			}

			collection.Set(items);
		}

		public static void Set<T, TV1, TV2>(this Collection<T> collection, IEnumerable<TV1> values1, IEnumerable<TV2> values2, Func<TV1, T> make1, Func<TV2, T> make2)
			where T : Context
		{
			IEnumerable<T> items;
			if(values1 == null)
			{
				items = values2 != null ? values2.Select(make2) : null;
			}
			else
			{
				// Each half keeps its own factory, and the results are joined in order: all
				// values1 items first, then all values2 items.
				items = values2 != null ? values1.Select( make1 ).Concat( values2.Select( make2 ) ) : values1.Select( make1 );
			}

			collection.Set(items);
		}

		public static void Set<T>(this Collection<T> collection, IEnumerable<T> items1, IEnumerable<T> items2)
			where T : Context
		{
			// This overload takes items that are already built. A null side is dropped, and if
			// both sides are null, null is passed on.
			collection.Set(items1 == null ? items2
				: items2 == null ? items1
				: items1.Concat( items2 ));
		}

		#region set items with parameter (mutating) factories

		/// <summary>
		/// The collection receives setter functions rather than finished items. A null values
		/// sequence gives null setters, because of the null-conditional operator.
		/// </summary>
		public static void Set2<T, TV>(this Collection<T> collection, IEnumerable<TV> values)
			where T : Context, ISettableContext<TV>, new()
		{
			IEnumerable<Func<T, T>> setters = values?.Select(ToSetter<T,TV>);

			collection.Set2(setters);
		}
		/// <summary>
		/// Each returned function captures its own v, so the setter for position i always applies
		/// the i-th value.
		/// </summary>
		static Func<T, T> MakeSetter<T, TV>(TV v)
			where T : Context, ISettableContext<TV>, new()
		{
			return item =>
			{
				// When the setter is called with null, it creates a fresh T. Otherwise it mutates
				// the item it was given.
				if(item == null)
					item = new T();

				item.Set(v);
				return item; // we return passed item here instead of new one - thus changing the original item if any
			};
		}

		/// <summary>
		/// The constraint here is Context, not SimpleContext as in the other guard overloads.
		/// </summary>
		public static void Set2<T, TV>(this Collection<T> collection, UserReadGuard user, IEnumerable<TV> values)
			where T : Context, ISettableContext2<TV>, new()
		{
			IEnumerable<Func<T, T>> setters = values?.Select(v => MakeSetter<T,TV>(user, v));

			collection.Set2(setters);
		}

		static Func<T, T> MakeSetter<T, TV>(UserReadGuard user, TV v)
			where T : Context, ISettableContext2<TV>, new()
		{
			return item =>
			{
				if(item == null)
					item = new T();

				item.Set(user, v);
				return item; // we return passed item here instead of new one - thus changing the original item if any
			};
		}

		#endregion

		/// <summary>
		/// This adapter gives Select a method group that matches Func&lt;TV, Func&lt;T, T&gt;&gt;.
		/// </summary>
		static Func<T, T> ToSetter<T,TV>(TV v) 
			where T : Context,  ISettableContext<TV>, new() => MakeSetter<T,TV>( v );
	}
}
