using System;

namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Represents HDF5 groups and datasets successfull reading event arguments.
    /// </summary>
    public class HDF5ReadAllFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves Status null; handlers that read Status need a null check when this constructor is
        /// used.
        /// </summary>
        public HDF5ReadAllFinishedEventArgs()
            : base()
        { }

        public HDF5ReadAllFinishedEventArgs(HDF5Status status)
            : base()
        { 
            this.Status = status; 
        }

        /// <summary>
        /// Gets the read status.
        /// </summary>
        public HDF5Status Status { get; private set; }
    }
}
