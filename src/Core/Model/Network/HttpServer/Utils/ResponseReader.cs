using System;
using System.IO;
using System.Text;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Network.HttpServer.Utils
{
    /// <summary>
    /// Reads a reply body as text in its charset (UTF-8 when none or an unknown one is given). A
    /// signed body starts with a line holding the 32 hex digits of its signature; that line is
    /// split off and Json holds the rest. Any other body is Json as it is.
    /// </summary>
    public class ResponseReader
    {
        private const int SignatureLength = 32;

        private readonly string _signature;

        public ResponseReader(MemoryStream data, string charset)
        {
            var text = GetEncoding(charset).GetString(data.ToArray());
            if (text.Length > SignatureLength && text[SignatureLength] == '\n' && IsHex(text, SignatureLength))
            {
                _signature = text.Substring(0, SignatureLength);
                Json = text.Substring(SignatureLength + 1);
            }
            else
            {
                Json = text;
            }
        }

        public string Json { get; private set; }

        /// <summary>
        /// The signature is the MD5 of key, Json and seed, as SignatureUtils builds it for
        /// requests. An unsigned body is never valid.
        /// </summary>
        public bool IsValid(string key, string seed)
        {
            if (_signature == null)
                return false;
            var expected = SignatureUtils.GetMd5Hash(key + Json + seed);
            return string.Equals(_signature, expected, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsHex(string text, int length)
        {
            for (var i = 0; i < length; i++)
            {
                if (!Uri.IsHexDigit(text[i]))
                    return false;
            }
            return true;
        }

        private static Encoding GetEncoding(string charset)
        {
            if (string.IsNullOrEmpty(charset))
                return Encoding.UTF8;
            try
            {
                return Encoding.GetEncoding(charset.Trim('"'));
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }
    }
}
