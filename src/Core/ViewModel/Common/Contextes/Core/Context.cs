/*
 * Base view-model node and the machinery that resolves binding paths against it. A Context
 * forwards Enable/Disable to abstract hooks and keeps lazily created, name-keyed caches of
 * properties and commands. FindCommand, FindProperty and FindCollection all delegate to
 * ContextHelper.Find. Find walks the path one segment at a time using reflection, with special
 * handling for collections (by index), tabs controllers, tabs contexts, variables and properties.
 * Along the way it registers the binding on each wrapper it passes through. At the last segment it
 * gives the node and name to a converter that produces a delegate, a property or a collection.
 * ContextList adds child enable/disable propagation, per-index placeholders and change events.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	public abstract class Context : IBindingTargetCache, IContext
	{
		/// <summary>
		/// Both dictionaries are created on the first registration, so a context that never
		/// registers anything allocates neither.
		/// </summary>
		private Dictionary<string, Property> _propertiesCache;
		private Dictionary<string, Delegate> _commandCache;

		public abstract bool Enabled { get; }

		protected abstract void EnableImpl();
		protected abstract void DisableImpl();

		protected Context()
		{
		}

		#region IContext

		public void Enable()
		{
			EnableImpl();
		}

		public void Disable()
		{
			DisableImpl();
		}

		#endregion

		#region IBindingTarget / Cache

		void IBindingTargetCache.RegisterProperty(string name, Property value)
		{
			if(_propertiesCache == null)
			{
				_propertiesCache = new Dictionary<string, Property>();
			}

			// Indexer assignment replaces an earlier entry with the same name, whereas Add would
			// throw.
			_propertiesCache[name] = value;
		}

		void IBindingTargetCache.RegisterCommand(string name, Delegate value)
		{
			if(_commandCache == null)
			{
				_commandCache = new Dictionary<string, Delegate>();
			}

			_commandCache[name] = value;
		}

		bool IBindingTargetCache.TryGetProperty(string name, out Property value)
		{
			// Before any registration there is no dictionary, so every lookup reports a miss with
			// a null value.
			if(_propertiesCache == null)
			{
				value = null;
				return false;
			}

			return _propertiesCache.TryGetValue(name, out value);
		}

		bool IBindingTargetCache.TryGetCommand(string name, out Delegate value)
		{
			if(_commandCache == null)
			{
				value = null;
				return false;
			}

			return _commandCache.TryGetValue(name, out value);
		}

		#endregion

		#region IBindingTarget Resolve

		public Delegate FindCommand(IBindingPath path, IBinding binding)
		{
			// Each call takes a fresh enumerator from the path, so resolution always starts at the
			// first segment.
			return ContextHelper.Find( this, path.GetEnumerator(), binding, ContextHelper.NodeToDelegate );
		}

		public Property FindProperty(IBindingPath path, IBinding binding)
		{
			return ContextHelper.Find( this, path.GetEnumerator(), binding, ContextHelper.NodeToProperty );
		}

		public IContextCollection FindCollection(IBindingPath path, IBinding binding)
		{
			return ContextHelper.Find( this, path.GetEnumerator(), binding, ContextHelper.NodeToCollection );
		}

		#endregion
	}

    /// <summary>Helps to resolve bindings paths and commands</summary>
    static class ContextHelper
    {
		/// <summary>Throws <see cref="NotFoundException"/> if target is not found (somewhere in a middle of property path)</summary>
		internal static T Find<T>( object node, IPathEnumerator path, IBinding binding, Converter<T> converter )
		{
			// This is the recursion's exit. A null node or an exhausted path yields default(T), so
			// an empty path resolves to null.
			if ( node == null || !path.MoveNext() )
				return default(T);

			object newNode;
			string name = path.Current;

			// CurrentAsIndex is nullable. With the lifted comparison, null >= 0 is false, so a
			// non-numeric segment never takes the collection branch.
			int? index = path.CurrentAsIndex;
			bool dependencyAdded = false;

			// node is collection
			if ( node is IContextCollection && index >= 0 )
			{
				var collection = (IContextCollection)node;
				// The segment is used as an index. The binding is registered on the placeholder
				// for that index, and the walk continues with the placeholder's current value.
				var placeholder = collection.GetItemPlaceholder(index.GetValueOrDefault());
				placeholder.AddBindingDependency(binding);
				dependencyAdded = true;
				newNode = placeholder.BaseValue;
			}
			// node is plain object
			else
			{
				// When no segment follows, the current name is the leaf. The converter turns node
				// plus name into the result, and no further reflection happens here.
				if ( !path.CanMoveNext() )
				{
					// end of resolution - nowhere to go, returning a property target
					return converter(node, name);
				}

				var type = node.GetType();

				// node is controller - get property from controller by name, not field
				if ( node is Contextes.Tabs.New.ITabsController )
				{
					// This looks up a public property by name. If none exists, control falls
					// through to the tabs-context check and then to field lookup.
					var property = type.GetProperty( name );
					if ( property != null )
					{
						return Find( property.GetValue( node, null ), path, binding, converter );
					}
				}

				if ( node is Contextes.Tabs.New.ITabsContext tabsContext )
				{
					var context = tabsContext[name];
					// The result is recursed on even when it is null, and a null node then returns
					// default(T) rather than throwing.
					return ContextHelper.Find( context, path, binding, converter );
				}

				// GetField with the default flags finds only public fields. A missing field logs a
				// warning and returns default(T) instead of throwing.
				var field = type.GetField( name );
				if ( field == null )
				{
					UnityEngine.Debug.LogWarning( "Failed to get field '" + name + "' in " + type );
					return default(T);
				}

				var value = field.GetValue( node );

				// node is variable (wrapper around another node usually)
				if ( value is VariableContext )
				{
					var variable = value as VariableContext;
					variable.AddBindingDependency( binding );
					dependencyAdded = true;
					newNode = variable.BaseValue;
				}
				// node is property
				else if ( value is Property )
				{
					var property = value as Property;
					property.AddBindingDependency( binding );
					dependencyAdded = true;

					// node is multiproperty
					if ( property is MultiProperty && index >= 0 )
						newNode = ((MultiProperty)property).GetRawValue( index.GetValueOrDefault() );
					else
						newNode = property.GetRawValue();
				}
				// node is IContext / IContextCollection / anything else
				else
				{
					newNode = value;
				}
			}

			// A null intermediate value aborts the walk. The exception records whether this step
			// had already registered the binding on a variable, property or placeholder.
			if ( newNode == null )
			{
				throw new NotFoundException( dependencyAdded );
			}

			return Find( newNode, path, binding, converter );
		}

		internal static Delegate NodeToDelegate( object node, string path )
		{
			// just in case
			if ( node == null )
				return null;

			// Non-public instance methods are also searched. Type.GetMethod throws
			// AmbiguousMatchException if the name is overloaded.
			MethodInfo method = node.GetType().GetMethod(path, BindingFlags.Default | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			if(method == null)
			{
				return null;
			}

			// find arguments
			ParameterInfo[] parameterInfos = method.GetParameters();
			var parameterInfosCount = parameterInfos.Length;

			// The parameter count picks the delegate type: (int, string) gives CommandArgs<int,
			// string>, one parameter gives CommandArg<T>, and any other count gives Command.
			// Delegate.CreateDelegate throws if the method's signature does not fit the chosen
			// type.
			Type type;
			// 1 parameter - command with 1 argument
			if (parameterInfosCount == 1)
			{
				type = typeof(CommandArg<>).MakeGenericType( parameterInfos[0].ParameterType );
			}
			// 2 parameters - command with 2 arguments
			else if (parameterInfosCount == 2)
			{
				type = typeof(CommandArgs<,>).MakeGenericType( parameterInfos[0].ParameterType, parameterInfos[1].ParameterType );
			}
			// any other number of parameters - plain command
			else
			{
				type = typeof(Command);
			}

			return Delegate.CreateDelegate(type, node, method);
		}

		internal static Property NodeToProperty( object node, string path )
		{
			// just in case
			if ( node == null )
				return null;

			// Non-public fields are searched too. A Property-typed field holding null returns
			// null.
			FieldInfo property = node.GetType().GetField(path, BindingFlags.Default | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			if(property != null)
			{
				if(typeof(Property).IsAssignableFrom(property.FieldType))
				{
					return property.GetValue(node) as Property;
				}

				// If the field exists but is not a Property, it is wrapped together with its owner
				// instead of returning null.
				return new NotFoundProperty(property, node);
			}
			else
			{
				return null;
			}
		}

		internal static IContextCollection NodeToCollection( object node, string path )
		{
			// just in case
			if ( node == null )
				return null;

			var expectedType = typeof(IContextCollection);

            // Unlike the command and property converters, this one finds public fields only.
            var field = node.GetType().GetField(path);
            if (field != null && expectedType.IsAssignableFrom(field.FieldType) )
            {
                return field.GetValue( node ) as IContextCollection;
            }

            Debug.LogWarning( string.Format( "Cannot bind Collection '{0}' in node '{1}'", ( !string.IsNullOrEmpty(path) ? path : "<EMPTY>" ), node) );
			return null;
		}

		static object GetNestedFieldValue( object node, string name )
		{
			if ( node == null )
				return null;

			var field = node.GetType().GetField( name );
			if ( field == null )
				return null;

			return field.GetValue( node );
		}

		public static IContext FindInnerContext( this IContext node, IBindingPath path, IBinding binding = null )
		{
			return FindInnerContext( node, path.GetEnumerator(), binding );
		}

		/// <summary>
		/// Each segment first tries a public field and then, if that is null, an index on a
		/// collection's placeholder. Variables are unwrapped after their binding is registered. An
		/// empty segment stops the walk early. Once a step yields null, every later step stays
		/// null.
		/// </summary>
		static IContext FindInnerContext( object node, IPathEnumerator path, IBinding binding )
		{
			while(path.MoveNext())
			{
				var name = path.Current;
				if ( String.IsNullOrEmpty( name ) )
					break;

				var next = GetNestedFieldValue( node, name );

				if(next == null)
				{
					int? index = path.CurrentAsIndex;
					var collection = node as IContextCollection;
					if(index >= 0 && collection != null)
					{
						next = collection.GetItemPlaceholder( index.GetValueOrDefault() );
					}
				}

				if ( next is VariableContext variable )
				{
					variable.AddBindingDependency( binding );
					next = variable.BaseValue;
				}

				node = next;
			}

			// A final node that is not an IContext comes back as null.
			return node as IContext;
		}

		#region nested types

		public class NotFoundException : Exception
		{
			public bool DependencyAdded { get; private set; }
			public NotFoundException(bool dependencyAdded)
			{
				DependencyAdded = dependencyAdded;
			}
		}

		internal delegate T Converter<out T>( object node, string leafPropertyName );

		public delegate void NotFoundDelegate();

		#endregion
	}

	public abstract class ContextList : Context, IContextCollection, IDynamicContext, IEnumerable<IContext>
    {
        public abstract int Count { get; }
        public abstract IContext this[int index] { get; }

		/// <summary>
		/// Placeholders are created per index on first request and reused afterwards. Each one
		/// wraps this[index] as it was at creation.
		/// </summary>
		private Dictionary<int, VariableContext<IContext>> _placeHolders;

        protected readonly IntProperty CountProperty = new IntProperty();
        readonly List<IBinding> _dependencies = new List<IBinding>();
        bool _enabled;

		public event Collection.ItemsChanged OnItemsChanged;
		public event ChangedDelegate Updated;
		public event ChangedDelegate Added;
		public event ChangedDelegate Removed;

		public delegate void ChangedDelegate(Assets.Core.Dependencies.Utility.SmartIEnumerable<IContext> changed);

        public ReadProperty<int> ItemsCount => CountProperty;
        public override bool Enabled => _enabled;
        protected override void EnableImpl()
        {
            // Enabling is idempotent. The flag is set before the children are enabled, so a
            // re-entrant call returns at once.
            if ( Enabled )
                return;

            _enabled = true;

            foreach(var context in GetContexts())
            {
                context.Enable();
            }
        }

        protected override void DisableImpl()
        {
            if ( !Enabled )
                return;

            _enabled = false;

            foreach ( var context in GetContexts() )
            {
                context.Disable();
            }
        }

        protected abstract IEnumerable<IContext> GetContexts();

        /// <summary>
        /// A null binding is ignored, and duplicates are rejected with a linear Contains, so each
        /// binding is stored once.
        /// </summary>
        public void AddBindingDependency(IBinding binding)
        {
            if ( binding == null )
                return;

            if(_dependencies.Contains(binding))
            {
                return;
            }

            _dependencies.Add(binding);
        }

		public VariableContext GetItemPlaceholder(int index)
		{
			if(_placeHolders != null && _placeHolders.TryGetValue(index, out var value))
			{
				return value;
			}

			value = new VariableContext<IContext>(this[index]);

			if(_placeHolders == null)
			{
				_placeHolders = new Dictionary<int, VariableContext<IContext>>();
			}

			// Add cannot collide here, because TryGetValue has just missed for this index.
			_placeHolders.Add(index, value);

			return value;
		}

		protected void RaiseUpdated(Assets.Core.Dependencies.Utility.SmartIEnumerable<IContext> updated)
		{
			Raise(Updated, updated);
		}

		protected void RaiseAdded(Assets.Core.Dependencies.Utility.SmartIEnumerable<IContext> added)
		{
			Raise(Added, added);
		}

		protected void RaiseRemoved(Assets.Core.Dependencies.Utility.SmartIEnumerable<IContext> removed)
		{
			Raise(Removed, removed);
		}

        /// <summary>
        /// Each typed event is followed by OnItemsChanged, so that event fires on every update, add
        /// or remove, even with no typed subscribers.
        /// </summary>
        void Raise(ChangedDelegate e, Assets.Core.Dependencies.Utility.SmartIEnumerable<IContext> updated)
        {
            e?.Invoke(updated);
            RaiseItemsChanged();
        }

		protected void RaiseItemsChanged()
		{
			OnItemsChanged?.Invoke();
		}

        public IEnumerator<IContext> GetEnumerator()
        {
            return GetContexts().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
