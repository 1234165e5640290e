using System;

namespace Assets.Core.Dependencies.Logging
{
	/// <summary>
	/// Marks a class's static logger field. The field takes its logger from LogManager, named after
	/// the class, in its initializer.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class LogAttribute : Attribute
	{
	}
}
