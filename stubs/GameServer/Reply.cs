// Stand-in of the game's server: the wire forms of its replies as the client reads them. A fault is
// "e" followed by FaultDto JSON ({"c": code, "m": message}); a game reply is signed as the client's
// ResponseReader checks it: a line with the MD5 (hex) of key + JSON + seed, then the JSON. The key
// strings are the ones the client code has (SignatureUtils.RequestSignaturePreSeed for requests,
// the key GameResponse passes to ResponseReader.IsValid for replies).
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class Reply
    {
        public const string RequestSignaturePreSeed = "REQUEST_SIGNATURE_PRESEED_PLACEHOLDER";
        public const string ResponseSignatureKey = "RESPONSE_SIGNATURE_KEY_PLACEHOLDER";

        public static string Fault(string message)
        {
            return "e" + new JsonObject { ["c"] = 0, ["m"] = message }.ToJsonString();
        }

        public static string Sign(string json, string seed)
        {
            return Md5(ResponseSignatureKey + json + seed) + "\n" + json;
        }

        public static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// A time as the client's JSON library reads a UTC DateTime.
        /// </summary>
        public static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A time the stand-in keeps as a string (written by Time, or read from the user's data), as UTC.
        /// </summary>
        public static DateTime ReadTime(JsonNode time)
        {
            return DateTime.Parse((string)time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
