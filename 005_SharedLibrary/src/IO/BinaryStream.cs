/*
 * Wraps another stream to read fixed-size integers and strings in a chosen byte order; every
 * Stream member is passed through to the wrapped stream, so positions and seeks are shared with
 * it. ReadUInt16, ReadInt32, ReadUInt32 and ReadString all go through ReadBytes, which loops over
 * Read. The integer readers also go through ReadNumber, which reorders the bytes for
 * System.BitConverter.
 */
using System;
using System.IO;
using System.Text;

namespace SharedLibrary.IO
{
    /// <summary>
    /// Stream that reads numbers in the byte order given by TypeByteEndianess from the stream it wraps.
    /// Closing it closes the wrapped stream.
    /// </summary>
    public class BinaryStream : Stream
    {
        private readonly Stream _stream;

        public BinaryStream(Stream stream, ByteEndianess byteEndianess)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            _stream = stream;
            // The byte order can be changed later through the property, and the change applies
            // from the next number read.
            TypeByteEndianess = byteEndianess;
        }

        public ByteEndianess TypeByteEndianess { get; set; }

        /// <summary>
        /// Reads count bytes, or fewer at the end of the stream
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            int read;
            // Read may return fewer bytes than asked, so the loop goes on until count bytes have
            // arrived or Read returns 0 at the end; a count of 0 reads nothing.
            while (offset < count && (read = _stream.Read(buffer, offset, count - offset)) > 0)
                offset += read;
            // A short read shrinks the array to what arrived: asking for 4 bytes with 3 left gives
            // a 3-byte array.
            if (offset != count)
                Array.Resize(ref buffer, offset);
            return buffer;
        }

        /// <summary>
        /// Reads size bytes in machine order (System.BitConverter) for the stream's byte order
        /// </summary>
        private byte[] ReadNumber(int size)
        {
            byte[] buffer = ReadBytes(size);
            // When this throws, the bytes of the short read have already been consumed from the
            // stream.
            if (buffer.Length != size)
                throw new EndOfStreamException();
            // The bytes are reversed only when the stream's order differs from the machine's:
            // big-endian bytes 01 02 on a little-endian machine become 02 01, which ToUInt16 reads
            // as 258.
            if ((TypeByteEndianess == ByteEndianess.LittleEndian) != System.BitConverter.IsLittleEndian)
                Array.Reverse(buffer);
            return buffer;
        }

        public UInt16 ReadUInt16()
        {
            return System.BitConverter.ToUInt16(ReadNumber(2), 0);
        }

        public Int32 ReadInt32()
        {
            return System.BitConverter.ToInt32(ReadNumber(4), 0);
        }

        public UInt32 ReadUInt32()
        {
            return System.BitConverter.ToUInt32(ReadNumber(4), 0);
        }

        /// <summary>
        /// Decodes the next count bytes, terminators included
        /// </summary>
        public string ReadString(int count, Encoding encoding)
        {
            byte[] buffer = ReadBytes(count);
            if (buffer.Length != count)
                throw new EndOfStreamException();
            return encoding.GetString(buffer);
        }

        public override bool CanRead { get { return _stream.CanRead; } }
        public override bool CanSeek { get { return _stream.CanSeek; } }
        public override bool CanWrite { get { return _stream.CanWrite; } }
        public override long Length { get { return _stream.Length; } }

        public override long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // The wrapped stream is disposed only on an explicit Dispose, not from a finalizer.
            if (disposing)
                _stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
