/*
 * Creates an HDF5 string type of variable length, UTF-8 encoded and null-terminated, for reading
 * and writing string datasets. GetTypeId fits the DatasetTypeIdProvider delegate, and Dispose
 * closes the type only once.
 */
using System;
using HDF.PInvoke;

namespace ElvoTra.HDF5ImportExport
{
    internal sealed class VariableLengthUTF8StringTypeProvider : IDisposable
    {
        private bool disposed;

        public VariableLengthUTF8StringTypeProvider ()
        {
            TypeId = H5T.create (H5T.class_t.STRING, H5T.VARIABLE);
            H5T.set_cset (TypeId, H5T.cset_t.UTF8);
            H5T.set_strpad (TypeId, H5T.str_t.NULLTERM);
        }

        public long TypeId { get; private set; }

        public long GetTypeId ()
        { return TypeId; }

        public void Dispose ()
        {
            if (!disposed)
            {
                H5T.close (TypeId);
            }
            disposed = true;
        }
    }
}
