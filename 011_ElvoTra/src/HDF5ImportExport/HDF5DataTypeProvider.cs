/*
 * Maps the struct type T to the matching native HDF5 type id, and supports only float, double, int
 * and byte.
 */
using System;
using HDF.PInvoke;

namespace ElvoTra.HDF5ImportExport
{
    internal static class HDF5DataTypeProvider<T> where T : struct
    {
        public static long HDF5Type ()
        {
            if (typeof (T) == typeof (float))
            {
                return H5T.NATIVE_FLOAT;
            }
            else if (typeof (T) == typeof (double))
            {
                return H5T.NATIVE_DOUBLE;
            }
            else if (typeof (T) == typeof (int))
            {
                return H5T.NATIVE_INT;
            }
            else if (typeof (T) == typeof (byte))
            {
                return H5T.NATIVE_UINT8;
            }
            else
            {
                // Any other T fails here, at the moment the type is requested, and not when the
                // provider delegate is built.
                throw new Exception ("no HDF5 Type for " + typeof (T).Name);
            }
        }
    }
}
