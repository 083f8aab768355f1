// Ionic.Zlib replacement: GZipStream, CompressionMode and ZlibException, handing on to the BCL's System.IO.Compression.GZipStream.
using System;
using System.IO;
using System.Text;

namespace Ionic.Zlib
{
    public enum CompressionMode
    {
        Compress,
        Decompress,
    }

    /// <summary>Raised when compressed data cannot be read.</summary>
    public class ZlibException : Exception
    {
        public ZlibException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A gzip stream over another stream: compresses what is written, or decompresses what is read.</summary>
    public class GZipStream : Stream
    {
        private readonly System.IO.Compression.GZipStream inner;

        public GZipStream(Stream stream, CompressionMode mode) : this(stream, mode, false) { }

        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
        {
            var bclMode = mode == CompressionMode.Compress
                ? System.IO.Compression.CompressionMode.Compress
                : System.IO.Compression.CompressionMode.Decompress;
            inner = new System.IO.Compression.GZipStream(stream, bclMode, leaveOpen);
        }

        /// <summary>Decompresses gzip data holding UTF-8 text.</summary>
        public static string UncompressString(byte[] compressed)
        {
            using (var input = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                var buffer = new byte[4096];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                }
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                return inner.Read(buffer, offset, count);
            }
            catch (IOException e)
            {
                throw new ZlibException(e.Message, e);
            }
        }

        public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }

        public override void Flush() { inner.Flush(); }

        public override bool CanRead { get { return inner.CanRead; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return inner.CanWrite; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
