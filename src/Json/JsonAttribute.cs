using System;

namespace Json
{
	/// <summary>
	/// Marks a field or property that JsonMain reads and writes, under the given name or, without
	/// one, under the member's own name. Unmarked members are neither read nor written.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class JsonAttribute : Attribute
	{
		public JsonAttribute()
		{
		}

		public JsonAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
