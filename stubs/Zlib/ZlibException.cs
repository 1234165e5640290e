// Stand-in for the Zlib library's error (Zlib.ZlibException): a damaged compressed stream.
using System;

namespace Zlib
{
    public class ZlibException : Exception
    {
        public ZlibException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
