// Stand-in for the Zlib library's gzip reader (Zlib.GZipStream): hands on to
// System.IO.Compression.GZipStream and reports a damaged stream as a ZlibException.
using System;
using System.IO;

namespace Zlib
{
    public class GZipStream : Stream
    {
        private readonly System.IO.Compression.GZipStream _inner;

        /// <summary>
        /// The mode argument is not read, so the stream always decompresses; the library's stream
        /// compresses when it is given its compress mode.
        /// </summary>
        public GZipStream(Stream stream, CompressionMode mode)
        {
            _inner = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress);
        }

        public override bool CanRead
        {
            get { return _inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                return _inner.Read(buffer, offset, count);
            }
            catch (InvalidDataException e)
            {
                throw new ZlibException(e.Message, e);
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
