/*
 * Converts blittable structs to and from raw bytes through interop marshalling, and declares two
 * shared constants.
 */
using System;
using System.Runtime.InteropServices;

namespace Assets.Scripts.Network
{
    public static class Network
    {
        public const int HEADER_SIZE = 8;
        public const uint MAGIC = 0xdeadc0de;

        public static byte[] SerializeSimpleStruct<T>(T x) where T : struct
        {
            // Marshal.SizeOf gives the unmanaged layout size, which sets the output length.
            var size = Marshal.SizeOf(x);
            var arr = new byte[size];

            // Pinning keeps the garbage collector from moving the array while the struct is copied
            // to its address.
            var handle = GCHandle.Alloc(arr, GCHandleType.Pinned);
            Marshal.StructureToPtr(x, handle.AddrOfPinnedObject(), false);
            handle.Free();

            return arr;
        }

        public static T DeserializeSimpleStruct<T>(byte[] buffer, int offset, int length)
            where T : struct
        {
            var obj = default(T);

            var arr = new byte[length];
            
            // BlockCopy throws when offset plus length runs past the end of the buffer.
            Buffer.BlockCopy(buffer, offset, arr, 0, length);
            
            GCHandle handle = GCHandle.Alloc(arr, GCHandleType.Pinned);
            // PtrToStructure builds T from the pinned copy, using T's unmanaged layout.
            obj = (T) Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            
            return obj;
        }
    }
}
