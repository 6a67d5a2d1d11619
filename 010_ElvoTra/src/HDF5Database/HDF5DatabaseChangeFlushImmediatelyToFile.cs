/*
 * Change hook that flushes the HDF5 file after each database change once a file id has been set.
 * The before hook does nothing.
 */
using System;
using HDF.PInvoke;
using ElvoTra.TrueMatch;

namespace ElvoTra.HDF5Database
{
    internal class HDF5DatabaseChangeFlushImmediatelyToFile : IDatabaseChange
    {

        /// <summary>
        /// Reads, writes and the flush all lock the instance, so the id cannot change halfway
        /// through a flush.
        /// </summary>
        public long? FileId
        {
            get { lock (this) { return _fileId; } }
            set { lock (this) { _fileId = value; } }
        }

        private long? _fileId;

        public void DoAfterDBChange()
        {
            lock (this)
            {
                // With no id set nothing is flushed. A negative flush result throws.
                if (_fileId.HasValue && H5F.flush(_fileId.Value, H5F.scope_t.LOCAL) < 0)
                {
                    throw new Exception("Could not flush HDF DB-File");
                }
            }
        }

        public void DoBeforeDBChange()
        {
            // Nothing to do
        }

    }
}
