using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Serialization;

namespace Json
{
	/// <summary>
	/// Maps a type to the members marked [Json], public or not and of the type or its bases, each
	/// under its [Json] name; [JsonSkip] and unmarked members are left out. A JSON key that no
	/// member takes goes to the unknownKey callback when there is one, and is dropped otherwise.
	/// </summary>
	internal class JsonContractResolver : DefaultContractResolver
	{
		private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private readonly Action<object, string> _unknownKey;

		public JsonContractResolver(Action<object, string> unknownKey)
		{
			_unknownKey = unknownKey;
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType)
		{
			var contract = base.CreateObjectContract(objectType);
			// A type whose constructors all take arguments is made blank and filled from the JSON.
			if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
				contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
			if (_unknownKey != null)
				contract.ExtensionDataSetter = (o, key, value) => _unknownKey(o, key);
			return contract;
		}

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
			// [NonSerialized] is for the engine's serializer; [Json] alone decides here.
			property.Ignored = false;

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
