using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Core.Model.Network.GameServer.Utils {
    public static class SignatureUtils {
        public const string RequestSignaturePreSeed = "REQUEST_SIGNATURE_PRESEED_PLACEHOLDER";
        public const string ResponseSignaturePreSeed = "RESPONSE_SIGNATURE_PRESEED_PLACEHOLDER";

        /// <summary>
        /// Hash input is the pre-seed, then data, then seed, in that order. Changing the order or
        /// the encoding changes every signature.
        /// </summary>
        public static string GenerateRequestSignature(string data, string seed) {
            return GetMd5Hash(RequestSignaturePreSeed + data + seed);
        }

        /// <summary>
        /// Text is hashed by its UTF-8 bytes.
        /// </summary>
        public static string GetMd5Hash(string value) {
            var encoder = new UTF8Encoding();
            var bytes = encoder.GetBytes(value);
            return GetMd5Hash(bytes);
        }

        public static string GetMd5Hash(byte[] bytes) {
            var md5 = new MD5CryptoServiceProvider();
            var hashBytes = md5.ComputeHash(bytes);

            var stringBuilder = new StringBuilder();
            foreach (var hashByte in hashBytes) {
                // Each byte becomes two lowercase hex digits, e.g. 0x0a gives "0a". A 16-byte MD5
                // digest therefore gives 32 characters.
                stringBuilder.Append(System.Convert.ToString(hashByte, 16).PadLeft(2, '0'));
            }

            // C# manipulates 0 or (0 with some 0xfs) as 0 or (0 with same 0xs) that's why checking total string length and adding leading zeros if necessary
            return stringBuilder.ToString().PadLeft(32, '0');
        }

        /// <summary>
        /// Hashes from the stream's current position to its end.
        /// </summary>
        public static string GetMd5Hash(Stream stream) {
            var md5 = new MD5CryptoServiceProvider();
            var hashBytes = md5.ComputeHash(stream);

            var stringBuilder = new StringBuilder();
            foreach (var hashByte in hashBytes) {
                stringBuilder.Append(System.Convert.ToString(hashByte, 16).PadLeft(2, '0'));
            }

            // C# manipulates 0 or (0 with some 0xfs) as 0 or (0 with same 0xs) that's why checking total string length and adding leading zeros if necessary
            return stringBuilder.ToString().PadLeft(32, '0');
        }
    }
}
