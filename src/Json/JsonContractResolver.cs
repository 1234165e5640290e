using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace Json
{
	/// <summary>
	/// Maps a type to the members marked [Json], public or not and of the type or its bases, each
	/// under its [Json] name; [JsonSkip] and unmarked members are left out.
	/// </summary>
	internal class JsonContractResolver : DefaultContractResolver
	{
		private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			var members = new List<MemberInfo>();
			for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (var member in type.GetMembers(MemberFlags))
				{
					if ((member is FieldInfo || member is PropertyInfo)
						&& member.IsDefined(typeof(JsonAttribute), true)
						&& !member.IsDefined(typeof(JsonSkipAttribute), true))
						members.Add(member);
				}
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			var attribute = member.GetCustomAttribute<JsonAttribute>(true);
			property.PropertyName = attribute.Name ?? member.Name;

			var field = member as FieldInfo;
			if (field != null)
			{
				property.Readable = true;
				property.Writable = true;
			}
			else
			{
				var prop = (PropertyInfo) member;
				property.Readable = prop.GetGetMethod(true) != null;
				property.Writable = prop.GetSetMethod(true) != null;
			}
			return property;
		}
	}
}
