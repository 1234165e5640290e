using System;

namespace Json
{
	/// <summary>
	/// Keeps a member out of the JSON even where it is also marked [Json].
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class JsonSkipAttribute : Attribute
	{
	}
}
