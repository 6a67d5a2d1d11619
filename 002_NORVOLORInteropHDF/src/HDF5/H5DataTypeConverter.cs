/*
 * Maps an HDF5 type identifier to an H5DataType value by comparing it in turn against a fixed list
 * of native types.
 */
using System;
using NORVOLOR.HDF5;

namespace NORVOLOR.Interop.HDF.HDF5
{
  internal static class H5DataTypeConverter
  {
    internal static H5DataType Convert ( Int64 h5TypeId )
    {
      // The first match wins; each check needs a positive result, so an error return counts as no
      // match, and any unmatched type yields NONE.
      if ( H5T.equal (h5TypeId, H5T.NATIVE_FLOAT) > 0 )
        return H5DataType.FLOAT;
      else if ( H5T.equal (h5TypeId, H5T.NATIVE_INT64) > 0 )
        return H5DataType.LONG;
      else if ( H5T.equal (h5TypeId, H5T.NATIVE_SHORT) > 0 )
        return H5DataType.SHORT;
      else if ( H5T.equal (h5TypeId, H5T.NATIVE_USHORT) > 0 )
          return H5DataType.USHORT;
      else if ( H5T.equal (h5TypeId, H5T.NATIVE_INT32) > 0 )
        return H5DataType.INT;
      else if ( H5T.equal (h5TypeId, H5T.NATIVE_UINT8) > 0 )
        return H5DataType.BYTE;
      else if ( H5T.equal (h5TypeId, H5T.NATIVE_HBOOL) > 0 )
        return H5DataType.BOOL;
      else if ( H5T.is_variable_str (h5TypeId) > 0 )
        return H5DataType.STRING;
      else
        return H5DataType.NONE;
    }
  }
}
