using System;

namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Represents HDF5 groups and datasets successfull creation event arguments.
    /// </summary>
    public class HDF5CreateAllFinishedEventArgs : EventArgs
    {
        public HDF5CreateAllFinishedEventArgs()
            : base()
        { }

        /// <summary>
        /// Status is set only here and cannot be changed after construction.
        /// </summary>
        public HDF5CreateAllFinishedEventArgs(HDF5Status status)
            : base()
        {
            this.Status = status;
        }

        /// <summary>
        /// Gets the write status.
        /// </summary>
        public HDF5Status Status { get; private set; }
    }
}
