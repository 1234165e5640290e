using System;

namespace Json.Core
{
	/// <summary>
	/// A JSON text that could not be read into its type, or a value that could not be written.
	/// </summary>
	public class JsonException : Exception
	{
		public JsonException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
