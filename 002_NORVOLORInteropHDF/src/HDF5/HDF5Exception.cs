/*
 * Defines an exception type whose two constructors pass a message, and optionally an inner
 * exception, straight to System.Exception.
 */
#region Statements


#endregion

namespace NORVOLOR.Interop.HDF.HDF5
{
    public class HDF5Exception : System.Exception
    {
        public HDF5Exception(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
        public HDF5Exception(string message)
            : base(message)
        {
        }
    }
}
