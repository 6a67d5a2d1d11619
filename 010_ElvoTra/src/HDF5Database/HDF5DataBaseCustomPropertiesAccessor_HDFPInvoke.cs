/*
 * Caches one sample's custom properties as key, type and string value, and loads them lazily from
 * a single HDF5 dataset of variable-length strings on first access. SetProperty and DeleteProperty
 * change only the cache. CommitChanges deletes the dataset and rewrites it from the whole cache,
 * between the change strategy's before and after hooks. Only string, int, uint and double are
 * supported. Values are stored as text with the type's full name and are parsed back on every
 * read.
 */
using System;
using System.Collections.Generic;
using ElvoTra.TrueMatch;
using HDF.PInvoke;
using System.Runtime.InteropServices;
using System.Text;
using ElvoTra.Base;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.HDF5Database
{
    public class HDF5DataBaseCustomPropertiesAccessor_HDFPInvoke : IRamanDatabaseCustomPropertiesAccessor
    {
        #region Construction / Destruction
        /// <summary>
        /// Only stores the handle and path and does not touch the file; nothing is read until the
        /// first property access. A null change strategy becomes a no-op object so CommitChanges
        /// can call the hooks without checks. A null or empty path throws ArgumentException.
        /// </summary>
        public HDF5DataBaseCustomPropertiesAccessor_HDFPInvoke(Int64 FileId,
                                     Boolean IsReadOnly,
                                     String PropertiesObjectPath,
                                     IDatabaseChange aDBChangeStrategy = null)
        {
            if (String.IsNullOrEmpty(PropertiesObjectPath)) throw new ArgumentException();

            DBFileId = FileId;
            PropertiesPath = PropertiesObjectPath;
            ReadOnly = IsReadOnly;
            DBChangeStrategy = aDBChangeStrategy;

            if(DBChangeStrategy == null)
            {
                DBChangeStrategy = new DBChangeDoNothing();
            }

            PropertiesDict = new Dictionary<string, Tuple<Type, String>>();

            LoadedFromDB = false;

        }
        #endregion Construction / Destruction

        #region ICustomPropertyModifier Interface
        public void SetProperty(string Key, Object Value)
        {
            // Value must be non-null, because GetType runs before any other check and throws on
            // null.
            var ValueType = Value.GetType();

            if (ReadOnly) throw new System.AccessViolationException("Database is read-only");

            // The cache is filled before any change because CommitChanges rewrites the entire
            // dataset, and unloaded file entries would otherwise be lost.
            if (!LoadedFromDB) ReadPropertiesFromFile(PropertiesDict);

            // The match is on the exact runtime type, so for example a long or a float is rejected
            // rather than converted.
            if (!SupportedTypesList.Contains(ValueType))
            {
                throw new System.AccessViolationException(String.Format("Unsupported Type: {0}", ValueType.ToString()));
            }

            if (ValueType == typeof(string) || ValueType == typeof(int) || ValueType == typeof(uint))
            {
                HDF5DatabaseFileDefinitions.ValidatePropertyString(Key, ValueType.FullName, Value.ToString());
                // The indexer adds a new key or overwrites an existing one, so setting the same
                // key twice keeps only the last value and type.
                PropertiesDict[Key] = new Tuple<Type,string>(ValueType, Value.ToString() );
            }
            else if (ValueType == typeof(double))
            {
                // G17 with the invariant culture keeps every bit of the double, for example 0.1 is
                // stored as "0.10000000000000001", which parses back to the same value.
                HDF5DatabaseFileDefinitions.ValidatePropertyString(Key, ValueType.FullName, 
                    String.Format(CultureInfo.InvariantCulture, "{0:G17}", Value));
                PropertiesDict[Key] = new Tuple<Type, string>(ValueType, 
                    String.Format(CultureInfo.InvariantCulture, "{0:G17}", Value));
            }
        }

        public void DeleteProperty(string Key)
        {
            if (ReadOnly) throw new AccessViolationException("Database is read-only");
            if (!LoadedFromDB) ReadPropertiesFromFile(PropertiesDict);

            // Deleting a key that is absent does nothing.
            if (PropertiesDict.ContainsKey(Key)) PropertiesDict.Remove(Key);
        }

        public void CommitChanges()
        {
            if (ReadOnly) throw new System.AccessViolationException("Database is read-only");
            // Both mutators load the cache first, so an unloaded cache means nothing changed; the
            // method then writes nothing and calls neither hook.
            if (!LoadedFromDB) return;

            // The after hook sits in the finally block and runs even on failure or on the early
            // return for an empty cache. It does not run if this before hook itself throws.
            DBChangeStrategy.DoBeforeDBChange();

            Int64 aPropDataSet = 0;
            Int64 aStrType = 0;
            Int64 aPropDataSpace = 0;

            try
            {

                // Delete Properties DataSet if existing
                if (H5L.exists(DBFileId, PropertiesPath) == 1)
                {
                    // The dataset is deleted and recreated so its length always equals the current
                    // property count. With an empty cache no dataset remains, and
                    // ReadPropertiesFromFile treats a missing dataset as no properties.
                    H5L.delete(DBFileId, PropertiesPath);
                }

                // No Properties to write --> No need to create DataSet
                if (PropertiesDict.Count == 0) return;

                // Create DataType as Variable Length UTF-8 String
                aStrType = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
                H5T.set_cset(aStrType, H5T.cset_t.UTF8);
                H5T.set_strpad(aStrType, H5T.str_t.NULLTERM);

                // Create DataSpace with dimension = Number of Properties
                aPropDataSpace = H5S.create_simple(1, new ulong[] { (ulong)PropertiesDict.Count }, null);

                // Create DataSet
                aPropDataSet = H5D.create(DBFileId, PropertiesPath, aStrType, aPropDataSpace);
                if (aPropDataSet < 0) throw new Exception("Creating Properties DataSet failed");

                // Determine Strings, create Pinned Memory Objects of Strings, and pin Pointers
                GCHandle[] aStrMemList = new GCHandle[PropertiesDict.Count];
                IntPtr[] aWriteData = new IntPtr[PropertiesDict.Count];
                int i = 0;
                foreach (var Key in PropertiesDict.Keys)
                {
                    // Create Property String
                    var aPropStr = HDF5DatabaseFileDefinitions.GetPropertyString(
                        Key, PropertiesDict[Key].Item1.FullName, PropertiesDict[Key].Item2);

                    // Copy Property String Bytes to byte array
                    byte[] aData = new byte[Encoding.UTF8.GetByteCount(aPropStr) + 1];
                    Array.Copy(Encoding.UTF8.GetBytes(aPropStr), aData,
                        Encoding.UTF8.GetByteCount(aPropStr));

                    // Allocate Pinned Memory for byte array
                    aStrMemList[i] = GCHandle.Alloc(aData, GCHandleType.Pinned);

                    // Write Pinned Memory Pointer into write data array
                    aWriteData[i] = aStrMemList[i].AddrOfPinnedObject();
                    i++;
                }

                // Allocate Pinned Memory for write data array
                GCHandle aWriteDataMem = GCHandle.Alloc(aWriteData, GCHandleType.Pinned);

                // Write Data
                int aWriteStatus = H5D.write(aPropDataSet, aStrType, 0, 0, 0, aWriteDataMem.AddrOfPinnedObject());

                // Free Memory
                aWriteDataMem.Free();
                foreach (var aMem in aStrMemList)
                {
                    aMem.Free();
                }
                if (aWriteStatus < 0) throw new Exception("Writing Properties DataSet failed");
            }
            finally
            {
                // Close Objects
                if(aStrType != 0) H5T.close(aStrType);
                if(aPropDataSpace != 0) H5S.close(aPropDataSpace);
                if(aPropDataSet != 0) H5D.close(aPropDataSet);

                DBChangeStrategy.DoAfterDBChange();
            }
        }
        #endregion ICustomPropertyModifier Interface

        #region ICustomPropertyReader / IGetModifiableInterface
        public bool IsModifiable
        {
            get { return !ReadOnly; }
        }
        public ICustomPropertyModifier GetModifiableInterface()
        {
            // A read-only accessor hands out no modifier, so callers must check for null.
            if (ReadOnly) return null;
            return this;
        }

        [ExcludeFromCodeCoverage]
        public ICollection<string> GetPropertyKeys()
        {
            if (!LoadedFromDB) ReadPropertiesFromFile(PropertiesDict);
            // Returns the cache's live key collection, which later SetProperty or DeleteProperty
            // calls change.
            return PropertiesDict.Keys;
        }

        public ICollection<Tuple<string, Type>> GetPropertyKeysTypes()
        {
            if (!LoadedFromDB) ReadPropertiesFromFile(PropertiesDict);
            ICollection<Tuple<string, Type>> aRet = new List<Tuple<string, Type>>();
            foreach( var Key in PropertiesDict.Keys)
            {
                aRet.Add(new Tuple<string, Type>(Key, PropertiesDict[Key].Item1));
            }
            return aRet;
        }

        /// <summary>
        /// The requested type must equal the stored type exactly, so asking for int on a uint
        /// property throws KeyNotFoundException. The cast through object lets the parsed value be
        /// returned as the generic type.
        /// </summary>
        public PropertyType GetProperty<PropertyType>(string Key)
        {
            if (!LoadedFromDB) ReadPropertiesFromFile(PropertiesDict);

            if (!PropertiesDict.ContainsKey(Key)) throw new KeyNotFoundException();

            if (PropertiesDict[Key].Item1 != typeof(PropertyType))
                throw new KeyNotFoundException("Value of existing Key has different Type");

            if (typeof(PropertyType) == typeof(string))
            {
                return (PropertyType)((Object)PropertiesDict[Key].Item2);
            }
            else if (typeof(PropertyType) == typeof(int))
            {
                return (PropertyType)((Object)Int32.Parse(PropertiesDict[Key].Item2));
            }
            else if (typeof(PropertyType) == typeof(uint))
            {
                return (PropertyType)((Object)UInt32.Parse(PropertiesDict[Key].Item2));
            }
            else if (typeof(PropertyType) == typeof(double))
            {
                return (PropertyType)((Object)PropertiesDict[Key].Item2.ParseDoubleInvariant());
            }

            throw new Exception("Unexpected Property Type");
        }

        public object GetPropertyAsObject(string Key)
        {
            if (!LoadedFromDB) ReadPropertiesFromFile(PropertiesDict);

            if (!PropertiesDict.ContainsKey(Key)) throw new KeyNotFoundException();

            // The conversion is chosen by the stored type, not by the caller, and the value is
            // returned boxed.
            if (PropertiesDict[Key].Item1 == typeof(string))
            {
                return PropertiesDict[Key].Item2;
            }
            else if (PropertiesDict[Key].Item1 == typeof(int))
            {
                return Int32.Parse(PropertiesDict[Key].Item2);
            }
            else if (PropertiesDict[Key].Item1 == typeof(uint))
            {
                return UInt32.Parse(PropertiesDict[Key].Item2);
            }
            else if (PropertiesDict[Key].Item1 == typeof(double))
            {
                return PropertiesDict[Key].Item2.ParseDoubleInvariant();
            }

            throw new Exception("Unexpected Property Type");
        }

        public IDictionary<string, object> GetPropertiesAsObjects()
        {
            if (!LoadedFromDB) ReadPropertiesFromFile(PropertiesDict);

            // Builds a new dictionary, so later changes to the cache do not show up in it. Each
            // value is converted through GetPropertyAsObject.
            var aRet = new Dictionary<string, object>();
            foreach( var aKey in PropertiesDict.Keys)
            {
                aRet.Add(aKey, GetPropertyAsObject(aKey));
            }
            return aRet;
        }

        #endregion ICustomPropertyReader / IGetModifiableInterface

        #region Members
        private readonly Int64 DBFileId;
        private readonly bool ReadOnly;
        private readonly String PropertiesPath;
        private readonly IDatabaseChange DBChangeStrategy;

        private readonly List<Type> SupportedTypesList = new List<Type>() { typeof(string), typeof(int), typeof(uint), typeof(double) };
        private readonly IDictionary<string, Tuple<Type, String>> PropertiesDict;
        /// <summary>
        /// Set true only after a successful read or when no dataset exists. After a failed read it
        /// stays false, so the next access tries again.
        /// </summary>
        private bool LoadedFromDB;
        #endregion Members

        #region Private Methods
        /// <summary>
        /// Fills the given dictionary from the dataset at PropertiesPath. HDF5 allocates each
        /// variable-length string it reads, and those allocations are released with H5.free_memory.
        /// On any failure the dictionary is cleared and the exception rethrown, so callers never
        /// see a partly loaded cache.
        /// </summary>
        private void ReadPropertiesFromFile(IDictionary<string, Tuple<Type, String>> PropsFromFileDict)
        {
            Int64 aPropDataSet = 0;
            Int64 aPropDataSpace = 0;
            Int64 aPropDataType = 0;

            try
            {
                if (H5L.exists(DBFileId, PropertiesPath) <= 0) { LoadedFromDB = true; return; }

                aPropDataSet = H5D.open(DBFileId, PropertiesPath);
                aPropDataSpace = H5D.get_space(aPropDataSet);

                // The layout CommitChanges writes is one-dimensional, and any other rank is
                // rejected.
                int NumDimensions = H5S.get_simple_extent_ndims(aPropDataSpace);
                if (NumDimensions != 1)
                {
                    throw new Exception(
                        String.Format("Properties Object has wrong Dimensions ({0}, should be 1)",
                        NumDimensions));
                }

                var aDataSpaceSize = H5S.get_simple_extent_npoints(aPropDataSpace);
                aPropDataType = H5D.get_type(aPropDataSet);

                // Determine Character Encoding
                var aCharSet = H5T.get_cset(aPropDataType);

                // Allocate array for Memory-Addresses of Properties Strings
                var aReadData = new IntPtr[aDataSpaceSize];

                // Create Pinned Memory object using these pointers
                var aReadDataMem = GCHandle.Alloc(aReadData, GCHandleType.Pinned);

                // Read Memory addresses from file
                H5D.read(aPropDataSet, aPropDataType, 0, 0, 0, aReadDataMem.AddrOfPinnedObject());
                // Only the pointer array needed pinning during the read. The pointers it now holds
                // stay valid until freed below.
                aReadDataMem.Free();

                try
                {
                    // Loop over Memory Addresses and read Properties string byte values
                    foreach (var aMemLoc in aReadData)
                    {
                        String aStr = null;
                        switch (aCharSet)
                        {
                            case H5T.cset_t.ASCII:
                                {
                                    aStr = Marshal.PtrToStringAnsi(aMemLoc);
                                    break;
                                }
                            case H5T.cset_t.UTF8:
                                {
                                    // UTF-8 bytes are copied up to the first zero byte and then
                                    // decoded as a whole, so multi-byte characters are kept
                                    // intact.
                                    var aStrBuf = new System.Collections.Generic.List<byte>();
                                    int aIndex = 0;
                                    while (true)
                                    {
                                        var aByte = Marshal.ReadByte(aMemLoc, aIndex);
                                        if (aByte == 0) break;
                                        aStrBuf.Add(aByte);
                                        aIndex += 1;
                                    }
                                    aStr = Encoding.UTF8.GetString(aStrBuf.ToArray());            
                                    break;
                                }
                            default:
                                {
                                    throw new Exception(String.Format("Unexpected Character Encoding {0}", aCharSet));
                                }
                        }

                        // One null or empty element aborts the whole load.
                        if (string.IsNullOrEmpty(aStr)) throw new Exception("Empty String read");

                        string aKey;
                        string aType;
                        string aValueString;
                        HDF5DatabaseFileDefinitions.GetPropertyKeyTypeValueFromString(
                            aStr, out aKey, out aType, out aValueString);

                        // Add rather than the indexer, so a key that appears twice in the file
                        // throws, and the catch below empties the cache.
                        if (aType == typeof(string).FullName) 
                        {
                            PropsFromFileDict.Add(aKey, new Tuple<Type,string>(typeof(string), aValueString));
                        }
                        else if(aType == typeof(int).FullName)
                        {
                            PropsFromFileDict.Add(aKey, new Tuple<Type, string>(typeof(int), aValueString));
                        }
                        else if (aType == typeof(uint).FullName)
                        {
                            PropsFromFileDict.Add(aKey, new Tuple<Type, string>(typeof(uint), aValueString));
                        }
                        else if (aType == typeof(double).FullName)
                        {
                            PropsFromFileDict.Add(aKey, new Tuple<Type, string>(typeof(double), aValueString));
                        }
                        else throw new Exception(String.Format("Unexpected Property Type in DB: {0}", aType));
                    }
                }
                finally
                {
                    // Runs even when parsing throws, so every HDF5-allocated string is released.
                    foreach (var aMemLoc in aReadData)
                    {
                        H5.free_memory(aMemLoc);
                    }          
                }
                LoadedFromDB = true;
            }
            catch
            {
                // Clearing leaves an empty cache with LoadedFromDB still false.
                PropsFromFileDict.Clear();
                throw;
            }
            finally
            {
                // Close Objects
                if(aPropDataType != 0) H5T.close(aPropDataType);
                if(aPropDataSpace != 0) H5S.close(aPropDataSpace);
                if(aPropDataSet != 0) H5D.close(aPropDataSet);
            }
        }
        
        #endregion Private Methods

    }
}
