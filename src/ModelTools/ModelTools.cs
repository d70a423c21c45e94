/*
 * Helpers for reading the binary model format: they wrap a byte array in a reader, read counted
 * lists and strings, and read enums by the size of their underlying integer. DynamicModel is the
 * base class that routes a patch to one of its children by field id.
 */
using System.Collections.Generic;
using System;
using System.IO;


namespace ModelTools
{
    public static class StreamExtensions 
    {
        public static BinaryReader ToReader(this byte[] array)
        {
            return new BinaryReader(new MemoryStream(array));
        }
    }
    public static class BinaryReaderTools
    {
        public static List<T> ReadList<T>(this BinaryReader stream) where T : IDeserializable, new() {
            // The count is a 16-bit unsigned value, so a list holds at most 65535 items.
            var count = (int)stream.ReadUInt16();
            var list = new List<T>();
            list.Capacity = count;
            for(int i = 0; i < count; ++i)
            {
                list.Add(DynamicModel.NewFromStream<T>(stream));
            }
            return list;
        }
        
        public static string ReadFentatiaString(this BinaryReader stream) {
            // The length counts characters, not bytes; ReadChars decodes them with the reader's
            // encoding.
            var count = (int)stream.ReadUInt16();
            return new string(stream.ReadChars(count));
        }
        static Dictionary<Type, Func<BinaryReader, object>> readers = new Dictionary<Type, Func<BinaryReader, object>>() {
            {typeof(byte), reader=> reader.ReadByte()},
            {typeof(ushort), reader=> reader.ReadUInt16()},
            {typeof(short), reader=> reader.ReadInt16()},
            {typeof(uint), reader=> reader.ReadUInt32()},
            {typeof(int), reader=> reader.ReadInt32()},
            {typeof(ulong), reader=> reader.ReadUInt64()},
            {typeof(long), reader=> reader.ReadInt64()},
        };
        /// <summary>
        /// The enum's underlying type picks the reader, so a byte-backed enum consumes one byte; an
        /// underlying type missing from the table, such as sbyte, makes the lookup throw.
        /// </summary>
        public static T ReadEnum<T>(this BinaryReader stream) {
            var type = Enum.GetUnderlyingType(typeof(T));
            var value = readers[type].Invoke(stream);
            return (T)value;
        }
    }

    public abstract class DynamicModel : IDynamicModel {
        public abstract void ReadFromStream(BinaryReader stream);
        public abstract IDynamicModel[] children { get; }
        public void RunPatch(BinaryReader stream) {
            // The field id is a 16-bit index into children, so 1 selects the second child; the
            // remaining bytes are that child's own patch.
            var idx = stream.ReadInt16();
            if(idx < 0)
                throw new ArgumentException("negative field id in dynamic model");
            var child = this.children[idx];
            child.RunPatch(stream);
        }
        public static T NewFromStream<T>(BinaryReader stream) where T : IDeserializable, new() {
            var newz = new T();
            newz.ReadFromStream(stream);
            return newz;
        }
    }
}
