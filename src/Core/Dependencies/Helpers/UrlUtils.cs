using System.Net;

namespace Assets.Core.Dependencies.Helpers
{
    /// <summary>
    /// Helpers for query-string values.
    /// </summary>
    public static class UrlUtils
    {
        /// <summary>
        /// Decodes a query-string value: '+' becomes a space and %xx escapes become their
        /// characters.
        /// </summary>
        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value);
        }
    }
}
