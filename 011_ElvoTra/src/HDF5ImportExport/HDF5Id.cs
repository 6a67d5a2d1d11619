/*
 * Disposable wrappers around raw HDF5 ids, each subclass closing its id with the close call for
 * its object kind: group, file, dataset or dataspace. Disposing keeps no flag, so each wrapper
 * must be disposed exactly once by its owner.
 */
using System;
using HDF.PInvoke;

namespace ElvoTra.HDF5ImportExport
{
    public abstract class HDF5Id : IDisposable
    {
        public readonly long ID;

        protected HDF5Id (long id)
        {
            ID = id;
        }

        public abstract void Dispose ();
    }

    public class HDF5GroupId : HDF5Id
    {
        public HDF5GroupId (long id)
            : base (id)
        {
        }

        public override void Dispose ()
        {
            H5G.close (ID);
        }
    }

    public class HDF5FileId : HDF5Id
    {
        public HDF5FileId (long id)
            : base (id)
        {
        }

        public override void Dispose ()
        {
            H5F.close (ID);
        }
    }

    public class HDF5DatasetId : HDF5Id
    {
        public HDF5DatasetId (long id)
            : base (id)
        {
        }

        public override void Dispose ()
        {
            H5D.close (ID);
        }
    }

    public class HDF5DataspaceId : HDF5Id
    {
        /// <summary>
        /// Id 0 is HDF5's H5S_ALL value, so passing AllData as the file dataspace selects the
        /// entire dataset. SpectrumWriter relies on this to write a whole spectrum at once.
        /// </summary>
        public static HDF5DataspaceId AllData = new HDF5DataspaceId (0);

        public HDF5DataspaceId (long id)
            : base (id)
        {
        }

        public override void Dispose ()
        {
            H5S.close (ID);
        }
    }
}
