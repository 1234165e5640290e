/*
 * Tags an initializer class with its owner type and level. The three-argument constructor also
 * ties the initializer to one application.
 */
using System;

namespace Assets.Core.Dependencies.Locator
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
	public class LocatorInitializerAttribute : Attribute
	{
		public LocatorInitializerAttribute(Type owner, LocatorInitializerLevel level)
		{
			Owner = owner;
			Level = level;
		}

		public LocatorInitializerAttribute(Type owner, LocatorInitializerLevel level, LocatorInitializerApp app)
		{
			// Requires App level exactly when app is something other than Project. The first check
			// rejects another app on a non-App level, and the second rejects Project on App level.
			if (level != LocatorInitializerLevel.App && app != LocatorInitializerApp.Project)
				throw new ArgumentException(string.Format("Can't use project appid with LocatorInitializerLevel.{0}", level));

			if (level == LocatorInitializerLevel.App && app == LocatorInitializerApp.Project)
				throw new ArgumentException(string.Format("LocatorInitializerLevel.App must be used with parameter LocatorInitializerApp"));

			Owner = owner;
			Level = level;
			App = app;
		}

		public Type Owner { get; private set; }
		public LocatorInitializerLevel Level { get; private set; }
		public LocatorInitializerApp App { get; private set; }
	}
}
