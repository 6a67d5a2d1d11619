using System;
using System.Runtime.InteropServices;

namespace ElvoTra.Base
{
    public static class BinaryStructConverter
    {
        /// <summary>
        /// The marshalled bytes of a struct, laid out as its StructLayout says.
        /// </summary>
        public static byte[] ToByteArray<T>(T aStruct) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(aStruct, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }
}
