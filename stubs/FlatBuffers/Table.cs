// FlatBuffers runtime replacement: Table, the reader generated table structs hold, and the offset and object types.
using System;

namespace FlatBuffers
{
    /// <summary>Implemented by every generated table.</summary>
    public interface IFlatbufferObject
    {
    }

    /// <summary>The offset of a finished table of type T, counted from the end of the buffer.</summary>
    public struct Offset<T> where T : struct
    {
        public int Value;

        public Offset(int value) { Value = value; }
    }

    public struct StringOffset
    {
        public int Value;

        public StringOffset(int value) { Value = value; }
    }

    public struct VectorOffset
    {
        public int Value;

        public VectorOffset(int value) { Value = value; }
    }

    /// <summary>Generated code calls the version method of the flatc that made it, so code of another version fails to build.</summary>
    public static class FlatBufferConstants
    {
        public const int FileIdentifierLength = 4;

        public static void FLATBUFFERS_2_0_8() { }
    }

    /// <summary>
    /// A table at bb_pos. Its first int is the signed distance back to its vtable, which holds the
    /// vtable size, the table size and then one ushort offset per field (0 = field absent).
    /// </summary>
    public struct Table
    {
        public int bb_pos;
        public ByteBuffer bb;

        public Table(int _i, ByteBuffer _bb)
        {
            bb_pos = _i;
            bb = _bb;
        }

        /// <summary>The offset of a field from the table start, or 0 when the field is absent.</summary>
        public int __offset(int vtableOffset)
        {
            int vtable = bb_pos - bb.GetInt(bb_pos);
            return vtableOffset < bb.GetShort(vtable) ? bb.GetShort(vtable + vtableOffset) : 0;
        }

        /// <summary>Follows the uoffset stored at offset.</summary>
        public int __indirect(int offset) { return offset + bb.GetInt(offset); }

        /// <summary>The string whose uoffset is stored at offset.</summary>
        public string __string(int offset)
        {
            offset += bb.GetInt(offset);
            return bb.GetStringUTF8(offset + 4, bb.GetInt(offset));
        }

        /// <summary>The element count of the vector whose field offset is given.</summary>
        public int __vector_len(int offset)
        {
            offset += bb_pos;
            offset += bb.GetInt(offset);
            return bb.GetInt(offset);
        }

        /// <summary>Where the first element of the vector whose field offset is given starts.</summary>
        public int __vector(int offset)
        {
            offset += bb_pos;
            return offset + bb.GetInt(offset) + 4;
        }

        public ArraySegment<byte>? __vector_as_arraysegment(int offset)
        {
            int o = __offset(offset);
            if (o == 0)
            {
                return null;
            }
            return bb.ToArraySegment(__vector(o), __vector_len(o));
        }

        public T[] __vector_as_array<T>(int offset) where T : struct
        {
            int o = __offset(offset);
            if (o == 0)
            {
                return null;
            }
            return bb.ToArray<T>(__vector(o), __vector_len(o));
        }

        public static bool __has_identifier(ByteBuffer bb, string ident)
        {
            if (ident.Length != FlatBufferConstants.FileIdentifierLength || bb.Length < bb.Position + 8)
            {
                return false;
            }
            for (int i = 0; i < FlatBufferConstants.FileIdentifierLength; i++)
            {
                if (ident[i] != (char)bb.Get(bb.Position + 4 + i))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
