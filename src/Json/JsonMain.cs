using System;
using System.IO;
using Newtonsoft.Json;

namespace Json
{
	/// <summary>
	/// Reads and writes JSON through the [Json] names of the members (see JsonContractResolver);
	/// the parsing and writing are Newtonsoft.Json's. A text or value that can't be handled throws
	/// Json.Core.JsonException.
	/// With warnings on, reading tells WarningOccured of each JSON key that no member takes, and
	/// writing tells it of each member that fails to be written and leaves that member out; with
	/// warnings off, such keys are dropped silently and such members throw.
	/// </summary>
	public static class JsonMain
	{
		private static readonly JsonContractResolver Resolver = new JsonContractResolver(null);
		private static readonly JsonContractResolver WarningResolver = new JsonContractResolver(OnUnknownKey);

		/// <summary>
		/// Receives the warnings; LogManager points it at the JsonMain logger.
		/// </summary>
		public static Action<string> WarningOccured;

		public static T FromJsonStr<T>(this string json)
		{
			return FromJsonStr<T>(json, true);
		}

		public static T FromJsonStr<T>(this string json, bool warnings)
		{
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)))
					return (T) CreateSerializer(warnings ? WarningResolver : Resolver).Deserialize(reader, typeof(T));
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				throw new Core.JsonException(string.Format("Failed to read {0} from JSON: {1}", typeof(T).FullName, e.Message), e);
			}
		}

		public static string ToJsonStr(this object value)
		{
			return ToJsonStr(value, true);
		}

		public static string ToJsonStr(this object value, bool warnings)
		{
			try
			{
				var serializer = CreateSerializer(Resolver);
				if (warnings)
					serializer.Error += OnWriteError;
				using (var writer = new StringWriter())
				{
					serializer.Serialize(writer, value);
					return writer.ToString();
				}
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				throw new Core.JsonException(string.Format("Failed to write {0} to JSON: {1}", value.GetType().FullName, e.Message), e);
			}
		}

		private static JsonSerializer CreateSerializer(JsonContractResolver resolver)
		{
			return JsonSerializer.Create(new JsonSerializerSettings
			{
				ContractResolver = resolver,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
			});
		}

		private static void OnUnknownKey(object target, string key)
		{
			Warn(string.Format("JSON key '{0}' is not a member of {1}", key, target.GetType().FullName));
		}

		/// <summary>
		/// Leaves out the member that failed; a failure of the whole value still throws.
		/// </summary>
		private static void OnWriteError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
		{
			if (e.CurrentObject == null)
				return;

			e.ErrorContext.Handled = true;
			Warn(e.ErrorContext.Error.Message);
		}

		private static void Warn(string message)
		{
			var warningOccured = WarningOccured;
			if (warningOccured != null)
				warningOccured(message);
		}
	}
}
