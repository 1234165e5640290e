/*
 * Service locator keyed by interface type. Its static constructor finds initializer classes in
 * assemblies marked with BraredexAttribute and runs them per owner in ascending level order. Each
 * initializer registers interface-to-implementation pairs through a Locator bound to that owner.
 * ISubscribable implementations are then created and subscribed at once, and the rest are created
 * lazily by Get, which also checks that the caller passes the registered owner. An exception
 * thrown during scanning surfaces as a TypeInitializationException on first use of the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;

namespace Assets.Core.Dependencies.Locator
{
	public class Locator
	{
		#region Private static fields
		private static readonly ILog                                             Log              = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Maps an interface to its implementation type and is shared by all owners. A later
		/// Register for the same interface overwrites the earlier entry.
		/// </summary>
		private static readonly Dictionary<Type, Type>                           RegisteredIntImpl = new Dictionary<Type, Type>();
		private static readonly Dictionary<Type, Type>                           RegisteredIntOwner = new Dictionary<Type, Type>();
		/// <summary>
		/// Eager instances, filled only inside the static constructor.
		/// </summary>
		private static readonly Dictionary<Type, ISubscribable>                  PreCreatedIntInst = new Dictionary<Type, ISubscribable>();
		private static readonly Dictionary<Type, object>                         CreatedIntInst     = new Dictionary<Type, object>();
		private static readonly LocatorInitializerApp                            AppId;
		#endregion

		#region Private fields

		private readonly Type _owner;
		/// <summary>
		/// Types registered through this instance, so duplicates are caught within one initializer
		/// but not across initializers.
		/// </summary>
		private readonly HashSet<Type> _registered;
		#endregion

		#region Constructors

		private Locator(Type owner)
		{
			_owner     = owner;
			_registered = new HashSet<Type>();
		}

		#endregion

		#region Static constructor
		static Locator()
		{
			AppId = (LocatorInitializerApp) BuildSettings.ApplicationId;

			var sw = Stopwatch.StartNew();
			Log.Info("Locator initialization started...");
			var initializers = new Dictionary<Type, SortedList<int, Type>>();

			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var assembly in assemblies)
			{
				// Only assemblies marked with BraredexAttribute are scanned. Initializers in other
				// assemblies are never run.
				var isBraredexAssembly = assembly.GetCustomAttributes(typeof(BraredexAttribute), false).Length > 0;
				if(!isBraredexAssembly)
					continue;
				foreach (var type in assembly.GetTypes())
				{
					var attrs = type.GetCustomAttributes(typeof (LocatorInitializerAttribute), false);
					if (attrs.Length == 0)
						continue;

					if (attrs.Length > 1)
						throw new ArgumentException("Each implementation of Locator initializer should have only one attribute");

					if (!typeof (ILocatorInitializer).IsAssignableFrom(type))
						throw new ArgumentException(string.Format("{0} locator initializer should implement ILocatorInitializer", type));

					var attr = (LocatorInitializerAttribute) attrs[0];
					// Initializers below App level always run. App-level ones run only when their
					// App matches the build's application id.
					if(attr.Level == LocatorInitializerLevel.App && attr.App != AppId)
						continue;

					SortedList<int, Type> ownerInits;
					if (!initializers.TryGetValue(attr.Owner, out ownerInits))
						initializers.Add(attr.Owner, ownerInits = new SortedList<int, Type>());
					
					// Keyed by the numeric level, so the SortedList enumerates each owner's
					// initializers from lowest to highest level, and two at the same level are
					// rejected.
					if (ownerInits.ContainsKey((int) attr.Level))
						throw new ArgumentException(string.Format("Dublicate for {0} owner of {1} level initializer was detected", attr.Owner, attr.Level));

					ownerInits.Add((int) attr.Level, type);
				}
			}

			foreach (var pair in initializers)
			{
				var owner = pair.Key;
				var inits = pair.Value;
				foreach ( var init in inits.Values )
				{
					var initializer = (ILocatorInitializer)Activator.CreateInstance(init);
					// Each initializer gets its own Locator, bound to the owner from its
					// attribute.
					initializer.Initialize( new Locator(owner) );
				}
			}

			foreach (var pair in RegisteredIntImpl)
			{
				var intType = pair.Key;
				var implType = pair.Value;
				// Only ISubscribable implementations are built here. This runs after every
				// initializer, so the instance follows the final mapping for each interface.
				if (!typeof (ISubscribable).IsAssignableFrom(implType))
					continue;
				
				var instance = (ISubscribable) Activator.CreateInstance(implType);
				PreCreatedIntInst.Add(intType, instance);
				instance.Subscribe();
			}
			Log.InfoFormat("Locator initialization done. Overhead: {0} ms", sw.ElapsedMilliseconds);
		}

		#endregion


		#region Public static API

		/// <summary>
		/// The body is empty. Calling it only makes the runtime run the static constructor if it
		/// has not run yet, so scanning happens at a moment the caller picks.
		/// </summary>
		public static void Initialize()
		{
			
		}
		

		public static TManager Get<TManager>(Type owner)
		{
			Type managerType = typeof (TManager);
			Type registeredImpl;
			if ( !RegisteredIntImpl.TryGetValue( managerType, out registeredImpl ) )
				throw new ArgumentException(string.Format("{0} type not registered", managerType));

			Type registeredOwner = RegisteredIntOwner[managerType];
			// Callers must pass the owner the interface was registered under; otherwise the lookup
			// throws even though the type is known.
			if (registeredOwner != owner)
				throw new ArgumentException(string.Format("Wrong {0} owner for type {1}, owner should be {2}", owner, managerType, registeredOwner));


			ISubscribable preCreated;
			if( PreCreatedIntInst.TryGetValue(managerType, out preCreated) )
			{
				return (TManager) preCreated;
			}
			
			// Non-subscribable instances are created on first request and cached one per
			// interface, so all callers share the same object.
			lock (CreatedIntInst) 
			{
				object instance;
				if ( !CreatedIntInst.TryGetValue( managerType, out instance ) )
				{
					CreatedIntInst.Add( managerType, instance = Activator.CreateInstance( registeredImpl ) );
				}

				return (TManager) instance;
			}
		}

		#endregion


		#region Public API

		public Locator Register<TManagerImpl>() where TManagerImpl : class, new()
		{
			return Register<TManagerImpl, TManagerImpl>();
		}
		
		/// <summary>
		/// Both types go into this locator's set, so one implementation cannot back two interfaces
		/// within one initializer. Register&lt;T&gt;() passes the same type as both.
		/// </summary>
		public Locator Register<TManagerInt, TManagerImpl>()	where TManagerInt : class
			where TManagerImpl : class, new()
		{
			var intType = typeof(TManagerInt);
			var implType = typeof (TManagerImpl);

			if (!_registered.Add(intType))
				throw new ArgumentException(string.Format("{0} already registered on this level.", intType));

			if (intType != implType && !_registered.Add(implType))
				throw new ArgumentException(string.Format("{0} already registered on this level.", implType));

			RegisteredIntImpl[intType] = implType;
			RegisteredIntOwner[intType] = _owner;
			return this;
		}

		#endregion
	}
}
