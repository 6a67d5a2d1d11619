using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NORVOLOR.HDF5;

namespace NORVOLOR.Interop.HDF.HDF5
{
  /// <summary>
  /// A class to store a single HDF5 attribute.
  /// These attributes are stored in the HDF5 group (H5G) ojects.
  /// </summary>
  /// <remarks>
  /// This class only stores int, float, double and byte[] arrays, 
  /// and string or array of strings.
  /// </remarks>
  public class HDF5Attribute
  {
    #region Fields

    /// <summary>
    /// Holds one attribute: name, value, the memory type id used to write it, and a one-element
    /// dims array where 0 means scalar.
    /// </summary>
    private String name;
    private Object value;
    private Int64 h5TypeId;
    private UInt64[] dims;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor to store the name and value of HDF5 attribute of type string.
    /// </summary>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The value of the attribute.</param>
    public HDF5Attribute ( String name, String value )
    {
      // C_S1 marks this attribute as text; CreateAll routes it to the variable-length string path
      // rather than writing it as a one-byte type.
      Intialize (name, value, H5T.C_S1);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, String[] value )
    {
      Intialize (name, value, H5T.C_S1);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, int value )
    {
      Intialize (name, value, H5T.NATIVE_INT32);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, int[] value )
    {
      Intialize (name, value, H5T.NATIVE_INT32);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, float value )
    {
      Intialize (name, value, H5T.NATIVE_FLOAT);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, float[] value )
    {
      Intialize (name, value, H5T.NATIVE_FLOAT);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, double value )
    {
      Intialize (name, value, H5T.NATIVE_DOUBLE);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, double[] value )
    {
      Intialize (name, value, H5T.NATIVE_DOUBLE);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, byte value )
    {
      Intialize (name, value, H5T.NATIVE_UINT8);
    }

    /// <summary>
    /// Overrides <see cref="HDF5Attribute(String,String)"/>
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public HDF5Attribute ( String name, byte[] value )
    {
      Intialize (name, value, H5T.NATIVE_UINT8);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Rejects blank names, null values and empty arrays, so every stored instance has a usable
    /// name and at least one element.
    /// </summary>
    private void Intialize ( String name, Object value, Int64 h5Type )
    {
      if (String.IsNullOrWhiteSpace (name))
        throw (new HDF5Exception (
          "The name provided for HDF5 attribute is null or empty."
        ));

      if (value == null)
        throw (new HDF5Exception (
          "The value provided for HDF5 attribute " + name + " is null."
        ));
      else if (value is Array)
      {
        // Arrays get a one-dimensional extent equal to their length, for example an int[3] gives
        // dims {3}.
        UInt64 length =
          (UInt64)((Array)value).LongLength;
        if (length == 0)
          throw (new HDF5Exception (
            "The value array provided for HDF5 attribute " + name + " is empty."
          ));
        else
          dims = new UInt64[] { length };
      }
      else
        dims = new UInt64[1];

      this.name = name;
      this.value = value;
      this.h5TypeId = h5Type;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// The value of this HDF5 attribute.
    /// </summary>
    public Object Value { get { return this.value; } }
    
    #endregion

    #region Internal methods

    /// <summary>
    /// Creates this HDF5 attribute within the parent object.
    /// If the attribute currently exists it is not over-written.
    /// </summary>
    /// <param name="h5LocId">
    /// the file or group identifier (H5 Group, Dataset).
    /// </param>
    /// <param name="fullParentObjectName">
    /// the absolute path name to the parent object (group, datasets)
    /// </param>
    /// <returns>True if successful otherwise false.</returns>
    internal Boolean Create ( Int64 h5LocId, String fullParentObjectName )
    {
      // The parent must be an existing group or dataset; its handle is opened here and always
      // closed in the finally block.
      Boolean isSuccessful = false;
      Int64 h5ObjId = 0;

      try
      {
        byte[] parentName =
          Encoding.UTF8.GetBytes (fullParentObjectName);

        if (!HDF5Group.Exists (h5LocId, parentName))
          throw (new HDF5Exception (
            "The specified attribute's parent object doesn't exist"
          ));

        // Strings created through this path are always stored as UTF-8 and existing attributes are
        // never overwritten.
        h5ObjId = H5O.open (h5LocId, parentName);
        if (h5ObjId > 0)
          isSuccessful = CreateAll (h5ObjId, false, true);
      }
      catch (Exception ex)
      {
        // Every failure, including the missing-parent case above, is rethrown wrapped with the
        // attribute name.
        throw (new HDF5Exception (
          "Unable to create HDF5 Attribute " + this.name, ex
        ));
      }
      finally
      {
        if (h5ObjId > 0)
          H5O.close (h5ObjId);
      }

      return (isSuccessful);
    }

    /// <summary>
    /// Creates this HDF5 attribute within the parent object.
    /// (Internal use only)
    /// </summary>
    /// <param name="h5LocId">
    /// the file or group identifier (H5 Group, Dataset).
    /// </param>
    /// <param name="overwriteData">
    /// indicates weather to overwrite the data if the attribute currently exists.
    /// </param>
    /// <param name="isUTF8">indicates whether strings are stored as UTF-8.</param>
    /// <returns>True if successful otherwise false.</returns>
    /// <remarks>
    /// The attribute's parent object will be closed.
    /// </remarks>
    internal Boolean CreateAll(Int64 h5LocId, Boolean overwriteData, Boolean isUTF8)
    {      
      // An existing attribute is left as it is unless overwriting is requested, in which case its
      // value is written in place without recreating it.
      Byte[] h5AttrName =
        Encoding.UTF8.GetBytes (this.name);
      Int32 status = H5A.exists (h5LocId, h5AttrName);
      if (status > 0 && !overwriteData)
        return(true);
      else if (status > 0 && overwriteData)
      {
        status = HDF5Attribute.WriteValue (
          h5LocId, h5AttrName, this.value, this.h5TypeId
        );
        return(status >= 0);
      }
      else if (this.h5TypeId == H5T.C_S1)
        status = CreateH5Attribute (h5LocId, isUTF8);  // to allow UTF8 encoding of strings
      else
        status = CreateH5Attribute (h5LocId, this.h5TypeId);

      return (status >= 0);
    }

    /// <summary>
    /// Reads the contents of the HDF5 attribute.
    /// </summary>
    /// <param name="h5LocId">the attribute's category (group or dataset) id.</param>
    /// <param name="fullParentObjectName">the name of the attribute's category.</param>
    /// <returns>True if successful otherwise false.</returns>
    internal Boolean Read(Int64 h5LocId, String fullParentObjectName)
    {
      // Returns false when the parent path does not exist; nothing is thrown for that case.
      Boolean isSuccessful = false;

      Byte[] h5Group =
       Encoding.UTF8.GetBytes (fullParentObjectName);
      if (!HDF5Group.Exists (h5LocId, h5Group))
        return (false);

      Int64 h5ObjId = H5O.open (h5LocId, h5Group);
      if (h5ObjId > 0)
      {
        isSuccessful = ReadAll (h5ObjId);
          H5O.close (h5ObjId);
      }

      return (isSuccessful);
    }

    /// <summary>
    /// Reads the contents of the HDF5 attribute.
    /// (Internal use only)
    /// </summary>
    /// <param name="h5LocId">the attribute's category (group or dataset) id.</param>
    /// <returns>True if successful otherwise false.</returns>
    internal Boolean ReadAll(Int64 h5LocId)
    {
      Int32 status;
      Boolean isSuccessful = false;

      // A missing attribute returns false and leaves the stored value unchanged; otherwise the
      // read fills this.value in place.
      Byte[] h5Name = Encoding.UTF8.GetBytes (this.name);
      status = H5A.exists (h5LocId, h5Name);
      if (status > 0)
      {
        status = ReadH5Attribute (
          h5LocId, this.name, this.h5TypeId, ref this.value
        );
        isSuccessful = (status >= 0);
      }

      return (isSuccessful);
    }

    /// <summary>
    /// Read a single HDF5 attribute value for the specified location id.
    /// </summary>
    /// <typeparam name="T">The attribute's Type</typeparam>
    /// <param name="h5LocId">the HDF5 file, group or dataset id.</param>
    /// <param name="parentFullPath">the group path to the parent object.</param>
    /// <param name="attributeName">the name of the attribute to be read.</param>
    /// <param name="value">ref to the attribute's value.</param>
    /// <returns>if successful it returns the number of HDF5 attributes were read.</returns>
    internal static Int32 ReadValue<T> (Int64 h5LocId, String parentFullPath, String attributeName, ref T value)
    {
      // Returns -1 when the parent, the attribute or a supported type for T is missing.
      Int32 result = -1;

      Byte[] h5GroupName = Encoding.UTF8.GetBytes (parentFullPath);
      if (!HDF5Group.Exists (h5LocId, h5GroupName))
      {
        return (result);
      }

      // Open the group or dataset
      Int64 h5Parent = H5O.open (h5LocId, h5GroupName);
      // Does the attribute exist
      Int32 status = H5A.exists (h5Parent, Encoding.UTF8.GetBytes (attributeName));
      if (status <= 0)
      {
        if (h5Parent > 0)
          H5O.close (h5Parent);
        return (result);
      } // If the attribute exists

      Int64 typeId = HDF5Attribute.GetTypeId<T> (value);
      if (typeId <= 0)
      {
        H5O.close (h5Parent);
        return (result);
      }
      // The value is boxed so the reader can replace it; for arrays the caller's array is filled,
      // so it must already be sized to hold the attribute.
      Object objectValue = value;
      result = HDF5Attribute.ReadH5Attribute (h5Parent, attributeName, typeId, ref objectValue);

      value = (T)objectValue;

      H5O.close (h5Parent);
      return (result);
    }

    /// <summary>
    /// Writes a single HDF5 attribute value.
    /// If the attribute currently does not exist it is not over-written.
    /// </summary>
    /// <typeparam name="T">the attribute's type (int, float, double or byte[n])</typeparam>
    /// <param name="h5LocId">the HDF5 file, group or dataset id.</param>
    /// <param name="parentFullPath">the group path to the parent object.</param>
    /// <param name="attributeName">the name of the attribute to be written to.</param>
    /// <param name="value">the the value to be written to the attribute.</param>
    /// <returns>if successful it returns the number of HDF5 attributes were written.</returns>
    internal static Int32 WriteValue<T> (Int64 h5LocId, String parentFullPath, String attributeName, T value)
    {
      // Only overwrites an existing attribute; it never creates one, and -1 is returned when it is
      // absent or T is unsupported.
      Int32 result = -1;
      Int64 typeId = HDF5Attribute.GetTypeId (value);
      if (typeId <= 0)
        return (result);

      Byte[] h5GroupName = Encoding.UTF8.GetBytes (parentFullPath);
      if (!HDF5Group.Exists (h5LocId, h5GroupName))
      {
        return (result);
      } 

      // Open the group or dataset
      Int64 h5Parent = H5O.open (h5LocId, h5GroupName);
      if (h5Parent <= 0)
        return (result);

      Byte[] attName = Encoding.UTF8.GetBytes (attributeName);
      Int32 status = H5A.exists (h5Parent, attName);
      if (status <= 0)
      {
        H5O.close (h5Parent);
        return (result);
      } 
      
      result = WriteValue (h5Parent, attName, value, typeId);

      H5O.close (h5Parent);
      return (result);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Creates a single HDF5 attribute within the specified HDF5 object.
    /// </summary>
    /// <param name="h5LocId">
    /// the file or group identifier (H5 Group, Dataset).
    /// </param>
    /// <param name="h5TypeId">
    /// the HDF5 type indicator (int, float, double, bytes)
    /// </param>
    /// <returns>True if successful otherwise false.</returns>
    private Int32 CreateH5Attribute(Int64 h5LocId, Int64 h5TypeId)
    {
      // Creates the dataspace and attribute, writes the pinned value, and closes every handle it
      // opened in the finally block.
      Int64 h5DataspaceId = 0, h5AttributeId = 0;
      Int32 status = -1;


      try
      {
        // dims[0] of 0 means a scalar value; otherwise a one-dimensional space sized to the array
        // length.
        h5DataspaceId =
          dims[0] == 0 ? H5S.create (H5S.class_t.SCALAR) : H5S.create_simple (1, dims, null);
        h5AttributeId = H5A.create (
          h5LocId, Encoding.UTF8.GetBytes (name), h5TypeId, h5DataspaceId
        );

        // The value is pinned so the GC cannot move it while the native write reads from its
        // address.
        GCHandle gch = GCHandle.Alloc (value, GCHandleType.Pinned);
        status = H5A.write (h5AttributeId, h5TypeId, gch.AddrOfPinnedObject ());
        gch.Free ();
      }
      catch (Exception ex)
      {
        throw (new HDF5Exception (
          "Unable to create HDF5 attribute: " + name, ex
        ));
      }
      finally
      {
        HDF5Attribute.CloseH5Attribute (0, h5DataspaceId, h5AttributeId);
      }

      return (status);
    }

    /// <summary>
    /// Creates a single HDF5 attribute (string or string[]) within the specified HDF5 object.
    /// </summary>
    /// <param name="h5LocId">
    /// the attribute's category (group or dataset)
    /// </param>
    /// <param name="isUTF8">indicates whether strings are stored as UTF-8.</param>
    /// <returns>True if successful otherwise false.</returns>
    private Int32 CreateH5Attribute(Int64 h5LocId, Boolean isUTF8)
    {
      // Builds a variable-length string type whose character set follows isUTF8, then writes one
      // string or the whole array.
      Int64 h5DataspaceId = 0; // Dataspace id
      Int64 h5AttributeId = 0; // Attribute id
      Int64 h5TypeId = 0; // Type id
      Int32 status = -1;

      try
      {
        // Create the datatype to refer to
        h5TypeId = H5T.create (H5T.class_t.STRING, H5T.VARIABLE);
        if (isUTF8)
          status = H5T.set_cset (h5TypeId, H5T.cset_t.UTF8);
        else
          status = H5T.set_cset (h5TypeId, H5T.cset_t.ASCII);

        h5DataspaceId =
          dims[0] == 0 ? H5S.create (H5S.class_t.SCALAR) : H5S.create_simple (1, dims, null);
        h5AttributeId = H5A.create (
          h5LocId, Encoding.UTF8.GetBytes (name), h5TypeId, h5DataspaceId
        );

        // A single string is wrapped in a one-element array, since the writer always takes an
        // array of pointers.
        if (value is String)
          status = WriteStrings (h5AttributeId, h5TypeId, new String[] { value as String }, 1, isUTF8);
        else
          status = WriteStrings (h5AttributeId, h5TypeId, value as String[], dims[0], isUTF8);
      }
      catch(Exception ex)
      {
        throw (new HDF5Exception (
          "Unable to create HDF5 attribute: " + name, ex
        ));
      }
      finally
      {
        HDF5Attribute.CloseH5Attribute (h5TypeId, h5DataspaceId, h5AttributeId);
      }

      return (status);
    }

    /// <summary>
    /// Get the attribute's type id for a given value.
    /// </summary>
    /// <typeparam name="T">the attribute's value type.</typeparam>
    /// <param name="value">the attribute's value.</param>
    /// <returns>the attribute's type id if successful otherwise -1</returns>
    static Int64 GetTypeId<T> ( T value )
    {
      // Maps a managed value or array to the native HDF5 type id; any other type returns -1, which
      // callers treat as unsupported.
      switch (value)
      {
        case String _:
        case String[] _:
          return (H5T.C_S1);

        case int _:
        case int[] _:
          return (H5T.NATIVE_INT32);

        case float _:
        case float[] _:
          return (H5T.NATIVE_FLOAT);

        case double _:
        case double[] _:
          return (H5T.NATIVE_DOUBLE);

        case byte _:
        case byte[] _:
          return (H5T.NATIVE_UINT8);
      }

      return (-1);
    }

    /// <summary>
    /// Writes a single HDF5 attribute value.
    /// If the attribute currently does not exist it is not over-written.
    /// </summary>
    /// <param name="h5ObjId">the objects's (file, group, dataset) id</param>
    /// <param name="attName">the name of the attribute to be written to.</param>
    /// <param name="value">the value of the attribute</param>
    /// <param name="attTypeId">
    /// a pre-defined HDF5 type (H5T.C_S(), H5T.NATIVE_INT32, 
    /// H5T.NATIVE_FLOAT, H5T.NATIVE_DOUBLE, H5T.NATIVE_INT8)
    /// </param>
    /// <returns>
    /// if successful it returns the number of HDF5 attributes were written.
    /// otherwise returns -1
    /// </returns>
    /// <remarks>
    /// Integer strings are assumed to have the same length as the attribute's existing length.
    /// </remarks>
    private static Int32 WriteValue (Int64 h5ObjId, Byte[] attName, Object value, Int64 attTypeId)
    {
      // Writes into an already existing attribute. Text is written using the attribute's stored
      // type, and numbers only when the stored type matches attTypeId exactly.
      Int32 result = -1;
      Int64 attId = H5A.open (h5ObjId, attName);
      if (attId <= 0)
        return (result);

      // Assume variable length strings
      Int64 h5TypeId = H5A.get_type (attId);
      if (h5TypeId > 0)
      {
        // Is this the attribute a variable length string
        if (attTypeId == H5T.C_S1)
        {
          // Special type is the equivalent to negation
          Int64 typeId = H5T.create (H5T.class_t.STRING, H5T.VARIABLE);
          // A positive result means the stored type equals a fresh variable-length string type,
          // and only then are strings encoded as UTF-8.
          Int32 isSpecial = H5T.equal (h5TypeId, typeId);
          H5T.close (typeId);

          Int64 dataspace = H5A.get_space (attId);
          // The element count comes from the stored attribute, so passing fewer strings leaves the
          // remaining slots as null pointers.
          Int64 dim = H5S.get_simple_extent_npoints (dataspace);
          H5S.close (dataspace);
          if (dim <= 0)
            return (result);

          if (value as String != null)
            result = WriteStrings (attId, h5TypeId, new String[] { value as String }, (UInt64)dim, isSpecial > 0);
          else if (value as String[] != null)
            result = WriteStrings (attId, h5TypeId, value as String[], (UInt64)dim, isSpecial > 0);
        }
        else if (H5T.equal (h5TypeId, attTypeId) > 0)
        {
          // Numeric writes happen only when the stored type equals the requested one; on a
          // mismatch the result stays -1.
          GCHandle gch = GCHandle.Alloc (value, GCHandleType.Pinned);
          result = H5A.write (attId, h5TypeId, gch.AddrOfPinnedObject ());
          gch.Free ();
        }

        H5T.close (h5TypeId);
      }

      H5A.close (attId);

      return (result);
    }


    /// <summary>
    /// Gets the number of HDF5 attributes whose type is not variable.
    /// </summary>
    /// <param name="h5LocId">the HDF5 group or dataset's id</param>
    /// <param name="fullDatasetName">the path name to the parent to the specified attribute.</param>
    /// <param name="attributeName">the name of the attribute.</param>
    /// <param name="numberOfLines">the number of lines for the given attribute's dataset</param>
    /// <param name="numberOfColumns">the number of columns for the given attribute's data</param>
    /// <returns>if successful the total number of elements in the given attribute's data</returns>
    internal static Int32 GetDataDimensions (Int64 h5LocId, String fullDatasetName, String attributeName, out UInt64 numberOfLines, out UInt64 numberOfColumns)
    {
      // Returns the rank of the attribute's dataspace; a rank of 1 gives one column, for example
      // dims {4} gives 4 lines and 1 column.
      Int32 result = -1;
      numberOfLines = 0;
      numberOfColumns = 0;
      Int64 h5AttrId = 0;
      Int64 h5Space = 0;
      Int64 h5ObjId = 0;

      Byte[] h5Name = Encoding.UTF8.GetBytes (fullDatasetName);
      if (!HDF5Group.Exists (h5LocId, h5Name))
      {
        return (result);
      }

      try
      {
        h5ObjId = H5O.open (h5LocId, h5Name);
        h5AttrId = H5A.open (h5ObjId, Encoding.UTF8.GetBytes (attributeName));
        h5Space = H5A.get_space (h5AttrId);
        result = H5S.get_simple_extent_ndims (h5Space);

        if (result > 0)
        {
          UInt64[] dims = new UInt64[result];
          UInt64[] maxDims = new UInt64[result];
          // The call returns the rank again, so result still distinguishes one-dimensional from
          // two-dimensional data here.
          result = H5S.get_simple_extent_dims (h5Space, dims, maxDims);

          numberOfLines = dims[0];
          numberOfColumns = (result == 1) ? 1 : dims[1];
        }
      }
      catch (Exception ex)
      {
        throw (new HDF5Exception (
          "Unable to get dimensions of HDF5 attribute: " + fullDatasetName, ex
        ));
      }
      finally
      {
        if (h5ObjId > 0)
          H5O.close (h5ObjId);
        if (h5AttrId > 0)
          H5A.close (h5AttrId);
        if (h5Space > 0)
          H5S.close (h5Space);
      }

      return (result);
    }

    /// <summary>
    /// Writes an array of strings to the specified HDF5 attribute.
    /// </summary>
    /// <param name="h5AttrId">the HDF5 attribute id.</param>
    /// <param name="h5TypeId">the HDF5's type id.</param>
    /// <param name="values">the string or array of strings to be written.</param>
    /// <param name="length">the array's length.</param>
    /// <param name="isUTF8">indicates whether strings are encoded as UTF-8.</param>
    /// <returns>if successful, the number of attributes written, otherwise -1.</returns>
    private static Int32 WriteStrings(Int64 h5AttrId, Int64 h5TypeId, String[] values, UInt64 length, bool isUTF8)
    {
      // Writes at most min(values.Length, length) strings; for example 2 strings into a 3-element
      // attribute leaves the third pointer null.
      UInt64 strLength = (UInt64)values.Length < length ?
        (UInt64)values.Length : length;
      GCHandle[] gch = new GCHandle[length];
      IntPtr[] memWrite = new IntPtr[length];
      List<UInt64> validIndices = new List<ulong>();

      // Null entries are left as null pointers and are never pinned, so only the valid indices are
      // freed afterwards.
      for (UInt64 index = 0; index < strLength; index++)
      {
        if (values[index] != null)
        {
          validIndices.Add (index);
          // The encoded byte arrays end with a zero byte, so the native side receives these bytes
          // with a terminator.
          if (isUTF8)
            gch[index] = GCHandle.Alloc (Encoding.UTF8.GetBytes (values[index] + "\0"), GCHandleType.Pinned);
          else
            gch[index] = GCHandle.Alloc (Encoding.ASCII.GetBytes (values[index] + "\0"), GCHandleType.Pinned);
          memWrite[index] = gch[index].AddrOfPinnedObject ();
        }
      }

      // The pointer array itself is pinned as well, and all handles stay pinned until the write
      // returns.
      GCHandle h = GCHandle.Alloc (memWrite, GCHandleType.Pinned);
      Int32 status = H5A.write (h5AttrId, h5TypeId, h.AddrOfPinnedObject ());
      h.Free ();

      foreach (UInt64 index in validIndices)
      {
        gch[index].Free ();
      }

      return (status);
    }


    /// <summary>
    /// Reads the contents of a given HDF5 attribute.
    /// (Internal use only)
    /// </summary>
    /// <param name="h5LocId">the HDF5 parent object - group or dataset's id</param>
    /// <param name="name">the name of the attribute</param>
    /// <param name="h5AttrTypeId">the attribute's type id</param>
    /// <param name="value">the value of the attribute</param>
    /// <returns>if successful the number of attributes read, otherwise -1</returns>
    private static Int32 ReadH5Attribute(Int64 h5LocId, String name, Int64 h5AttrTypeId, ref Object value)
    {
      // Text reads require a preallocated array of at least the stored element count, or a string
      // instance; other types are read into the pinned value.
      Int32 status = -1;
      Int64 h5AttrId = 0, h5TypeId = 0;

      try
      {
        h5AttrId = H5A.open (h5LocId, Encoding.UTF8.GetBytes (name));

        // Assume variable length strings
        if (h5AttrTypeId == H5T.C_S1)
        {
          long h5Space = H5A.get_space (h5AttrId);
          long npoints = H5S.get_simple_extent_npoints (h5Space);
          H5S.close (h5Space);

          // Something is wrong with the file we will leave
          if (npoints <= 0)
            return (status);

          h5TypeId = H5A.get_type (h5AttrId);

          Int64 typeId = H5T.create (H5T.class_t.STRING, H5T.VARIABLE);
          // Variable-length strings are read as native pointers; fixed-length ones are read as a
          // flat byte buffer.
          Int32 isSpecial = H5T.equal (h5TypeId, typeId);
          H5T.close (typeId);

          if (value as String[] != null)
          {
            String[] values = value as String[];
            // the number of requested strings is always larger
            // then the number of attribute values.
            if (values.Length < npoints)
              return (status);

            if(isSpecial > 0)
              status = ReadUnicodeStrings (h5AttrId, h5TypeId, (ulong)npoints, ref values);
            else
              status = ReadAsciiStrings (h5AttrId, h5TypeId, (ulong)npoints, ref values);
          }
          else if (value is String)
          {
            if (isSpecial > 0)
              status = ReadUnicodeString (h5AttrId, h5TypeId, ref value);
            else
              status = ReadAsciiString (h5AttrId, h5TypeId, ref value);
          }
        }
        else
        {
          // The boxed value is pinned and filled directly, so it must be an array with room for
          // every element of the attribute.
          GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
          status = H5A.read (h5AttrId, h5AttrTypeId, handle.AddrOfPinnedObject ());
          handle.Free ();
        }
      }
      catch (Exception ex)
      {
        throw (new HDF5Exception (
          "Unable to read HDF5 attribute: " + name, ex
        ));
      }
      finally
      {
        // The type handle is only set on the string path; a zero type or dataspace handle is
        // skipped by the close helper.
        HDF5Attribute.CloseH5Attribute (h5TypeId, 0, h5AttrId);
      }

      return (status);
    }

    /// <summary>
    /// Reads the ascii and utf-8 HDF5 attribute in a string.
    /// </summary>
    /// <param name="h5AttrId">the attribute's id</param>
    /// <param name="h5TypeId">the attribute's type id</param>
    /// <param name="value">the value of the attribute</param>
    /// <returns>if successful, it returns the number of attributes read, otherwise -1</returns>
    /// <remarks>
    /// Reads fixed string's since all attributes are a fixed length, that is
    /// the length is the same for all data values.  It will read a single
    /// string.
    /// </remarks>
    private static Int32 ReadAsciiString(Int64 h5AttrId, Int64 h5TypeId, ref Object value)
    {
      // Reads one fixed-length string of the type's full size; any padding bytes stay in the
      // resulting string.
      IntPtr typeSize = H5T.get_size (h5TypeId);
      Int32 intPtrSize = (Int32)typeSize;
      IntPtr var = Marshal.AllocHGlobal (intPtrSize);
      Int32 result = H5A.read (h5AttrId, h5TypeId, var);

      Byte[] bytes = new Byte[intPtrSize];
      Marshal.Copy (var, bytes, 0, intPtrSize);
      value = Encoding.UTF8.GetString (bytes);

      Marshal.FreeHGlobal (var);

      return (result);
    }

    /// <summary>
    /// Reads the ascii and UTF-8 HDF5 attribute.
    /// </summary>
    /// <param name="h5AttrId">the attribute's id</param>
    /// <param name="h5TypeId">the attribute's type id</param>
    /// <param name="count">the number of strings to read</param>
    /// <param name="values">the value of the attribute</param>
    /// <returns>if successful, it returns the number of attributes read, otherwise -1</returns>
    private static Int32 ReadAsciiStrings(Int64 h5AttrId, Int64 h5TypeId, UInt64 count, ref String[] values)
    {
      // Assume it's from an ASCII ordered 'C' file.
      // Is the string is a single type the length will be the same for all
      // Read the strings into a buffer 
      int strSize = (int)(IntPtr)H5T.get_size (h5TypeId);
      int valueCount = (int)count;
      // The buffer holds count strings of strSize bytes each, for example 3 strings of 8 bytes
      // need 24 bytes.
      int strWidth = strSize * valueCount;
      IntPtr var = Marshal.AllocHGlobal (strWidth);
      Int32 result = H5A.read (h5AttrId, h5TypeId, var);

      
      Byte[] bytes = new Byte[strWidth];
      Marshal.Copy (var, bytes, 0, strWidth);
      // Shortcut for only a single string.
      if (valueCount == 1)
      {
        // With a single value the whole buffer is decoded as is, padding included.
        values[0] = Encoding.UTF8.GetString (bytes);
        Marshal.FreeHGlobal (var);
        return (result);
      }

      List<Byte> aString = new List<Byte> ();
      for (int stringIndex = 0; stringIndex < valueCount; stringIndex++)
      {
        aString.Clear ();
        // Each string stops at its first zero byte or at the last byte of its slot, whichever
        // comes first.
        for (int index = strSize*stringIndex; bytes[index] != 0 && index < strSize*(stringIndex + 1) - 1; index++)
        {
          aString.Add (bytes[index]);
        }
        values[stringIndex] = Encoding.UTF8.GetString (aString.ToArray ());
      }
      
      Marshal.FreeHGlobal (var);

      return (result);
    }

    /// <summary>
    /// Reads the UTF-8 HDF5 attribute pointer for strings.
    /// </summary>
    /// <param name="h5AttrId">the attribute's id</param>
    /// <param name="h5TypeId">the attribute's type id</param>
    /// <param name="value">the value of the attribute</param>
    /// <returns>if successful, it returns the number of attributes read, otherwise -1</returns>
    /// <remarks>
    /// Reads non-fixed string's since not all attributes are a fixed length, that is
    /// the length is not the same for all data values.
    /// </remarks>
    private static Int32 ReadUnicodeString(Int64 h5AttrId, Int64 h5TypeId, ref Object value)
    {
      // HDF5 returns one pointer to a library-allocated, zero-terminated string that must be
      // released with H5.free_memory.
      IntPtr[] stringPtr = new IntPtr[1];
      GCHandle gch = GCHandle.Alloc (stringPtr, GCHandleType.Pinned);
      Int32 result = H5A.read (h5AttrId, h5TypeId, gch.AddrOfPinnedObject ());

      // A null pointer means the stored string is null, so value becomes null rather than an empty
      // string.
      if (stringPtr[0] == IntPtr.Zero)
      {
        value = null;
        gch.Free ();
        return (result);
      }

      // read the string to calculate its length
      Int32 length = 0;
      // The length is found by scanning for the zero terminator, for example the bytes for "abc"
      // followed by 0 give 3.
      while (Marshal.ReadByte (stringPtr[0], length) != 0)
        length++;

      // copy the unmanaged string and create a new managed string
      Byte[] bytes = new Byte[length];
      Marshal.Copy (stringPtr[0], bytes, 0, bytes.Length);
      value = Encoding.UTF8.GetString (bytes);

      // release unmanaged the string
      H5.free_memory (stringPtr[0]);
      gch.Free ();

      return (result);
    }

    /// <summary>
    /// Reads the UTF-8 HDF5 attribute.
    /// </summary>
    /// <param name="h5AttrId">the attribute's id</param>
    /// <param name="h5TypeId">the attribute's type id</param>
    /// <param name="count">the number of strings to read</param>
    /// <param name="values">the value of the attribute</param>
    /// <returns>if successful, it returns the number of attributes read, otherwise -1</returns>
    private static Int32 ReadUnicodeStrings(Int64 h5AttrId, Int64 h5TypeId, UInt64 count, ref String[] values)
    {
      // One pointer per stored element; each non-null pointer is decoded and then released with
      // H5.free_memory.
      IntPtr[] stringPtrs = new IntPtr[count];
      GCHandle gch = GCHandle.Alloc (stringPtrs, GCHandleType.Pinned);
      Int32 result = H5A.read (h5AttrId, h5TypeId, gch.AddrOfPinnedObject ());

      for (UInt64 index = 0; index < count; index++)
      {
        // A null pointer maps to a null entry in the array and is not released.
        if (stringPtrs[index] == IntPtr.Zero)
        {
          values[index] = null;
          continue;
        }

        // read the string to calculate its length.
        Int32 length = 0;
        while (Marshal.ReadByte (stringPtrs[index], length) != 0)
          length++;

        // copy the unmanaged string and create a new managed string.
        Byte[] bytes = new Byte[length];
        Marshal.Copy (stringPtrs[index], bytes, 0, bytes.Length);
        values[index] = Encoding.UTF8.GetString (bytes);

        // release the unmanaged object
        H5.free_memory (stringPtrs[index]);
      }

      gch.Free ();

      return (result);
    }

    /// <summary>
    /// Closes the HDF5 for a given attribute.
    /// </summary>
    /// <param name="h5TypeId">attributes type</param>
    /// <param name="h5DataspaceId">attribute's simple space</param>
    /// <param name="h5AttributeId">attributes' id</param>
    private static void CloseH5Attribute(Int64 h5TypeId, Int64 h5DataspaceId, Int64 h5AttributeId)
    {
      // Closes only the handles that were opened, because callers pass 0 for any they did not use.
      if (h5TypeId > 0)
        H5T.close (h5TypeId);
      if (h5DataspaceId > 0)
        H5S.close (h5DataspaceId);
      if (h5AttributeId > 0)
        H5A.close (h5AttributeId);
    }

    #endregion
  }
}
