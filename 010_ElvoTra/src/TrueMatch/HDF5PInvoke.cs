/*
 * Declares imports of HDF5 high-level helpers from hdf5_hl.dll for string, float and double
 * attributes and dimension scales, with cdecl calls and ANSI strings. ReadStringAttribute reads
 * the attribute's stored size before reading the text and rejects oversized values. An exception
 * type carrying only a message is also defined.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using HDF.PInvoke;

namespace ElvoTra.TrueMatch
{
    public static class HDF5PInvoke
    {

        #region DLL Imports
        /// <summary>
        /// The DLL is resolved at the first call, and a missing library throws DllNotFoundException
        /// then.
        /// </summary>
        private const string HDF5HLDLLName = "hdf5_hl.dll"; //Dll Name for DLL-Import

        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int H5LTset_attribute_string(Int64 loc_id, String obj_name, String attr_name, String attr_data);
        /// <summary>
        /// Private, because the caller must allocate the StringBuilder; ReadStringAttribute sizes
        /// it first.
        /// </summary>
        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int H5LTget_attribute_string(Int64 loc_id, String obj_name, String attr_name, StringBuilder data);
        /// <summary>
        /// Size is the number of elements in the buffer, passed as a native-sized integer.
        /// </summary>
        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int H5LTset_attribute_float(Int64 loc_id, String obj_name, String attr_name, float[] buffer, IntPtr size);
        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int H5LTget_attribute_float(Int64 loc_id, String obj_name, String attr_name, out float data);
        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int H5LTset_attribute_double(Int64 loc_id, String obj_name, String attr_name, double[] buffer, IntPtr size);
        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int H5LTget_attribute_double(Int64 loc_id, String obj_name, String attr_name, out double data);
        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int H5LTfind_attribute(Int64 loc_id, String attr_name);

        [DllImport(HDF5HLDLLName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int H5DSset_scale(Int64 DataSetId, String dimname);


        #endregion DLL Imports

        #region Public Methods
        /// <summary>
        /// Opens the attribute only to read its stored size. It throws if that size exceeds
        /// MaxStringLen, 1000 by default. Otherwise it reads the text through the high-level call
        /// into a buffer of that capacity. Empty names throw ArgumentException, and the attribute
        /// handle is closed in every case.
        /// </summary>
        public static string ReadStringAttribute(Int64 loc_id, String objectName, String attributeName, System.UInt32 MaxStringLen = 1000)
        {

            long aStringAttribId = 0;

            try
            {
                if (string.IsNullOrEmpty(objectName))
                {
                    throw new ArgumentException();
                }
                if (string.IsNullOrEmpty(attributeName))
                {
                    throw new ArgumentException();
                }

                aStringAttribId = H5A.open_by_name(loc_id, objectName, attributeName);

                // Zero or negative ids are treated as a missing attribute.
                if (aStringAttribId <= 0)
                {
                    throw new Exception("Attribute not found at location id");
                }

                H5A.info_t aStringAttribInfo = new H5A.info_t();
                if (H5A.get_info(aStringAttribId, ref aStringAttribInfo) <0)
                {
                    throw new Exception("Attribute Information could not be read");
                }

                // The size is in bytes, so with the default limit a 1200-byte attribute throws
                // before anything is read.
                if (aStringAttribInfo.data_size > MaxStringLen)
                {
                    throw new Exception(string.Format(
                        "String-Attribute Size ({0}) exceeds specified maximum String Length ({1})",
                        aStringAttribInfo.data_size, MaxStringLen));
                }

                var aSampName = new StringBuilder((int)aStringAttribInfo.data_size);

                if (H5LTget_attribute_string(loc_id, objectName, attributeName, aSampName) < 0)
                {
                    throw new Exception("Cannot read Sample name Attribute");
                }

                return aSampName.ToString();
            
            }
            finally
            {
                // Zero means the attribute was never opened, so there is nothing to close.
                if (aStringAttribId != 0) H5A.close(aStringAttribId);
            }
        }
        #endregion Public Methods

    }

    public class SetAttributeException : Exception
    {
        public SetAttributeException(String Message) : base(Message) { }
    }
}
