using System;
using System.IO;

namespace Assets.Core.Model.Network.HttpServer.Utils
{
    public static class StreamUtils
    {
        private const int BufferSize = 4096;

        /// <summary>
        /// A Content-Encoding naming gzip (in any case) means GZip; anything else, or none, means no
        /// encoding.
        /// </summary>
        public static StreamEncodingType GetEncodingType(string contentEncoding)
        {
            if (!string.IsNullOrEmpty(contentEncoding) && contentEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                return StreamEncodingType.GZip;
            return StreamEncodingType.NoEncoding;
        }

        /// <summary>
        /// Copies the stream to its end into a new memory stream positioned at its start.
        /// </summary>
        public static MemoryStream ReadFromStream(Stream stream)
        {
            var result = new MemoryStream();
            var buffer = new byte[BufferSize];
            int read;
            while ((read = stream.Read(buffer, 0, BufferSize)) > 0)
                result.Write(buffer, 0, read);
            result.Position = 0;
            return result;
        }
    }
}
