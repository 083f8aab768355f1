// FlatBuffers runtime replacement: FlatBufferBuilder, which writes a buffer from its end towards its start.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FlatBuffers
{
    /// <summary>
    /// Objects are written back to front: an offset is the distance of an object from the end of the
    /// buffer, so it stays valid when the buffer grows at its front. Children (strings, vectors,
    /// tables) must be finished before the table that points at them is started.
    /// </summary>
    public class FlatBufferBuilder
    {
        private ByteBuffer bb;
        // Index of the first used byte; everything from here to the end is written.
        private int space;
        private int minAlign = 1;
        // Field offsets of the open table (0 = not set), and where it started.
        private int[] vtable;
        private int objectStart;
        private int vectorNumElems;

        public FlatBufferBuilder(int initialSize)
        {
            if (initialSize <= 0)
            {
                initialSize = 1;
            }
            bb = new ByteBuffer(initialSize);
            space = initialSize;
        }

        /// <summary>The offset of the last written byte from the end of the buffer.</summary>
        public int Offset { get { return bb.Length - space; } }

        /// <summary>The whole backing buffer; after Finish its Position is the start of the data.</summary>
        public ByteBuffer DataBuffer { get { return bb; } }

        public void Pad(int size)
        {
            for (int i = 0; i < size; i++)
            {
                bb.PutByte(--space, 0);
            }
        }

        /// <summary>
        /// Makes room for additionalBytes followed by a value of the given size, padding so that the
        /// value ends up aligned to its size.
        /// </summary>
        public void Prep(int size, int additionalBytes)
        {
            if (size > minAlign)
            {
                minAlign = size;
            }
            int alignSize = (~(bb.Length - space + additionalBytes) + 1) & (size - 1);
            while (space < alignSize + size + additionalBytes)
            {
                int oldLength = bb.Length;
                var grown = new ByteBuffer(Math.Max(oldLength * 2, oldLength + alignSize + size + additionalBytes));
                Array.Copy(bb.Array, 0, grown.Array, grown.Length - oldLength, oldLength);
                bb = grown;
                space += grown.Length - oldLength;
            }
            Pad(alignSize);
        }

        public void PutBool(bool x) { bb.PutByte(space -= 1, (byte)(x ? 1 : 0)); }

        public void PutByte(byte x) { bb.PutByte(space -= 1, x); }

        public void PutShort(short x) { bb.PutShort(space -= 2, x); }

        public void PutInt(int x) { bb.PutInt(space -= 4, x); }

        public void PutUint(uint x) { bb.PutUint(space -= 4, x); }

        public void PutLong(long x) { bb.PutLong(space -= 8, x); }

        public void PutFloat(float x) { bb.PutFloat(space -= 4, x); }

        public void PutDouble(double x) { bb.PutDouble(space -= 8, x); }

        public void AddBool(bool x) { Prep(1, 0); PutBool(x); }

        public void AddByte(byte x) { Prep(1, 0); PutByte(x); }

        public void AddShort(short x) { Prep(2, 0); PutShort(x); }

        public void AddInt(int x) { Prep(4, 0); PutInt(x); }

        public void AddUint(uint x) { Prep(4, 0); PutUint(x); }

        public void AddLong(long x) { Prep(8, 0); PutLong(x); }

        public void AddFloat(float x) { Prep(4, 0); PutFloat(x); }

        public void AddDouble(double x) { Prep(8, 0); PutDouble(x); }

        /// <summary>Writes a uoffset to an object already written, relative to where it is stored.</summary>
        public void AddOffset(int off)
        {
            Prep(4, 0);
            PutInt(Offset - off + 4);
        }

        /// <summary>Writes the raw bytes of blittable values as one block of a vector.</summary>
        public void Add<T>(T[] x) where T : struct { Add(new ArraySegment<T>(x)); }

        public void Add<T>(ArraySegment<T> x) where T : struct
        {
            int bytes = x.Count * Marshal.SizeOf(typeof(T));
            space -= bytes;
            bb.Put(space, x.Array, x.Offset, x.Count);
        }

        public void Add<T>(IntPtr ptr, int sizeInBytes) where T : struct
        {
            space -= sizeInBytes;
            bb.Put(space, ptr, sizeInBytes);
        }

        public void StartVector(int elemSize, int count, int alignment)
        {
            vectorNumElems = count;
            Prep(sizeof(int), elemSize * count);
            Prep(alignment, elemSize * count);
        }

        /// <summary>Writes the element count in front of the elements added since StartVector.</summary>
        public VectorOffset EndVector()
        {
            PutInt(vectorNumElems);
            return new VectorOffset(Offset);
        }

        /// <summary>A length-prefixed, zero-terminated UTF-8 string; null gives offset 0, which leaves the field out.</summary>
        public StringOffset CreateString(string s)
        {
            if (s == null)
            {
                return new StringOffset(0);
            }
            var utf8 = Encoding.UTF8.GetBytes(s);
            Prep(sizeof(int), utf8.Length + 1);
            PutByte(0);
            space -= utf8.Length;
            Array.Copy(utf8, 0, bb.Array, space, utf8.Length);
            PutInt(utf8.Length);
            return new StringOffset(Offset);
        }

        public void StartTable(int numFields)
        {
            vtable = new int[numFields];
            objectStart = Offset;
        }

        private void Slot(int slot) { vtable[slot] = Offset; }

        // A field equal to its schema default is not written: the reader gives the default back.
        public void AddBool(int o, bool x, bool d) { if (x != d) { AddBool(x); Slot(o); } }

        public void AddByte(int o, byte x, byte d) { if (x != d) { AddByte(x); Slot(o); } }

        public void AddInt(int o, int x, int d) { if (x != d) { AddInt(x); Slot(o); } }

        public void AddUint(int o, uint x, uint d) { if (x != d) { AddUint(x); Slot(o); } }

        public void AddLong(int o, long x, long d) { if (x != d) { AddLong(x); Slot(o); } }

        public void AddFloat(int o, float x, float d) { if (x != d) { AddFloat(x); Slot(o); } }

        public void AddDouble(int o, double x, double d) { if (x != d) { AddDouble(x); Slot(o); } }

        public void AddOffset(int o, int x, int d) { if (x != d) { AddOffset(x); Slot(o); } }

        /// <summary>
        /// Closes the open table: writes its vtable in front of it and points the table's first int
        /// at it. Returns the table's offset.
        /// </summary>
        public int EndTable()
        {
            AddInt(0);
            int tableOffset = Offset;
            int used = vtable.Length;
            while (used > 0 && vtable[used - 1] == 0)
            {
                used--;
            }
            for (int i = used - 1; i >= 0; i--)
            {
                AddShort((short)(vtable[i] != 0 ? tableOffset - vtable[i] : 0));
            }
            AddShort((short)(tableOffset - objectStart));
            AddShort((short)((used + 2) * sizeof(short)));
            // The table's address minus its vtable's address.
            bb.PutInt(bb.Length - tableOffset, Offset - tableOffset);
            vtable = null;
            return tableOffset;
        }

        public void Finish(int rootTable, string fileIdentifier) { Finish(rootTable, fileIdentifier, false); }

        public void FinishSizePrefixed(int rootTable, string fileIdentifier) { Finish(rootTable, fileIdentifier, true); }

        private void Finish(int rootTable, string fileIdentifier, bool sizePrefix)
        {
            int identifierLength = fileIdentifier == null ? 0 : FlatBufferConstants.FileIdentifierLength;
            Prep(minAlign, sizeof(int) + identifierLength + (sizePrefix ? sizeof(int) : 0));
            for (int i = identifierLength - 1; i >= 0; i--)
            {
                PutByte((byte)fileIdentifier[i]);
            }
            AddOffset(rootTable);
            if (sizePrefix)
            {
                AddInt(Offset);
            }
            bb.Position = space;
        }

        /// <summary>A copy of the finished data, exactly its size.</summary>
        public byte[] SizedByteArray() { return bb.ToArray(bb.Position, bb.Length - bb.Position); }
    }
}
