using System;

namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Represents a HDF5 status object.
    /// </summary>
    public class HDF5Status
    {
        /// <summary>
        /// Error stays null for a Completed status; the Create and Read methods attach the
        /// exception only for Error.
        /// </summary>
        public HDF5Status(HDF5State state, string message = null, Exception error = null)
        { 
            this.State = state;
            this.Message = message;
            this.Error = error;
        }

        /// <summary>
        /// Gets error if any, else null.
        /// </summary>
        public Exception Error { get; private set; }
        
        /// <summary>
        /// Gets the message.
        /// </summary>
        public String Message { get; private set; }

        /// <summary>
        /// Gets the HDF5 write state.
        /// </summary>
        public HDF5State State { get; private set; }
    }
}
