using System;
using System.IO;
using Newtonsoft.Json;

namespace Json
{
	/// <summary>
	/// Reads and writes JSON through the [Json] names of the members (see JsonContractResolver);
	/// the parsing and writing are Newtonsoft.Json's. A text or value that can't be handled throws
	/// Json.Core.JsonException.
	/// With warnings on, a JSON key that no member takes, and a member that can't be read or
	/// written, are told to WarningOccured and stepped over; with warnings off, such keys are
	/// ignored and such members throw.
	/// </summary>
	public static class JsonMain
	{
		private static readonly JsonContractResolver Resolver = new JsonContractResolver();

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
				{
					var value = CreateSerializer(warnings).Deserialize(reader, typeof(T));
					return value == null ? default(T) : (T) value;
				}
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
				using (var writer = new StringWriter())
				{
					CreateSerializer(warnings).Serialize(writer, value);
					return writer.ToString();
				}
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				throw new Core.JsonException(string.Format("Failed to write {0} to JSON: {1}", value.GetType().FullName, e.Message), e);
			}
		}

		private static JsonSerializer CreateSerializer(bool warnings)
		{
			var serializer = JsonSerializer.Create(new JsonSerializerSettings
			{
				ContractResolver = Resolver,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				MissingMemberHandling = warnings ? MissingMemberHandling.Error : MissingMemberHandling.Ignore,
			});
			if (warnings)
				serializer.Error += OnError;
			return serializer;
		}

		/// <summary>
		/// Steps over the member that failed, leaving errors of the text itself (syntax, a value of
		/// the wrong kind) and of the whole value to throw.
		/// </summary>
		private static void OnError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
		{
			if (e.CurrentObject == null || !(e.ErrorContext.Error is JsonSerializationException))
				return;

			e.ErrorContext.Handled = true;
			var warningOccured = WarningOccured;
			if (warningOccured != null)
				warningOccured(e.ErrorContext.Error.Message);
		}
	}
}
