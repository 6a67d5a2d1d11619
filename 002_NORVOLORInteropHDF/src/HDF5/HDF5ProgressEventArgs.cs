using System;

namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Represents HDF5 progress event arguments.
    /// </summary>
    public class HDF5ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HDF5ProgressEventArgs"/> class.
        /// </summary>
        public HDF5ProgressEventArgs(HDF5Progress progress)
        {
            // The progress object is shared by reference with the handlers.
            this.Progress = progress;            
        }

        /// <summary>
        /// Gets the progress information.
        /// </summary>
        public HDF5Progress Progress { get; private set; }
    }
}
