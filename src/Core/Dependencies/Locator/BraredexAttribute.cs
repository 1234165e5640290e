/*
 * Marks an assembly so the Locator scans its types for initializers.
 */
using System;

namespace Assets.Core.Dependencies.Locator
{
	
	[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
	public sealed class BraredexAttribute : Attribute
	{
		public BraredexAttribute()
		{
		}
	}
}
