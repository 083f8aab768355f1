// FlatBuffers runtime replacement: ByteBuffer, a little-endian view over a byte array.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FlatBuffers
{
    public class ByteBuffer
    {
        private readonly byte[] buffer;

        public ByteBuffer(byte[] buffer) : this(buffer, 0) { }

        public ByteBuffer(byte[] buffer, int position)
        {
            this.buffer = buffer;
            Position = position;
        }

        public ByteBuffer(int size) : this(new byte[size]) { }

        /// <summary>Where the data starts (the root offset of a finished buffer).</summary>
        public int Position { get; set; }

        public int Length { get { return buffer.Length; } }

        internal byte[] Array { get { return buffer; } }

        public byte Get(int index) { return buffer[index]; }

        public short GetShort(int index) { return (short)ReadLittleEndian(index, 2); }

        public int GetInt(int index) { return (int)ReadLittleEndian(index, 4); }

        public uint GetUint(int index) { return (uint)ReadLittleEndian(index, 4); }

        public long GetLong(int index) { return (long)ReadLittleEndian(index, 8); }

        public float GetFloat(int index)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(GetInt(index)), 0);
        }

        public double GetDouble(int index) { return BitConverter.Int64BitsToDouble(GetLong(index)); }

        public string GetStringUTF8(int start, int length) { return Encoding.UTF8.GetString(buffer, start, length); }

        public void PutByte(int index, byte value) { buffer[index] = value; }

        public void PutShort(int index, short value) { WriteLittleEndian(index, (ushort)value, 2); }

        public void PutInt(int index, int value) { WriteLittleEndian(index, (uint)value, 4); }

        public void PutUint(int index, uint value) { WriteLittleEndian(index, value, 4); }

        public void PutLong(int index, long value) { WriteLittleEndian(index, (ulong)value, 8); }

        public void PutFloat(int index, float value)
        {
            PutInt(index, BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
        }

        public void PutDouble(int index, double value) { PutLong(index, BitConverter.DoubleToInt64Bits(value)); }

        /// <summary>Copies the raw bytes of blittable values to index (host byte order, little-endian here).</summary>
        public void Put<T>(int index, T[] values, int start, int count) where T : struct
        {
            // Any struct type is taken here; the FlatBuffers ByteBuffer accepts only scalar
            // element types, throwing ArgumentException otherwise and for an empty array.
            var size = Marshal.SizeOf(typeof(T));
            var handle = GCHandle.Alloc(values, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(new IntPtr(handle.AddrOfPinnedObject().ToInt64() + (long)start * size), buffer, index, count * size);
            }
            finally
            {
                handle.Free();
            }
        }

        public void Put(int index, IntPtr data, int sizeInBytes) { Marshal.Copy(data, buffer, index, sizeInBytes); }

        /// <summary>Reads count blittable values starting at index.</summary>
        public T[] ToArray<T>(int index, int count) where T : struct
        {
            var result = new T[count];
            var size = Marshal.SizeOf(typeof(T));
            var handle = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(buffer, index, handle.AddrOfPinnedObject(), count * size);
            }
            finally
            {
                handle.Free();
            }
            return result;
        }

        public byte[] ToArray(int index, int length)
        {
            var result = new byte[length];
            System.Array.Copy(buffer, index, result, 0, length);
            return result;
        }

        public ArraySegment<byte> ToArraySegment(int index, int length) { return new ArraySegment<byte>(buffer, index, length); }

        /// <summary>
        /// Reads and writes here index the array directly, so a bad index throws
        /// IndexOutOfRangeException; the FlatBuffers ByteBuffer first checks offset and length and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private ulong ReadLittleEndian(int index, int size)
        {
            ulong value = 0;
            for (int i = size - 1; i >= 0; i--)
            {
                value = (value << 8) | buffer[index + i];
            }
            return value;
        }

        private void WriteLittleEndian(int index, ulong value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                buffer[index + i] = (byte)(value >> (8 * i));
            }
        }
    }
}
