using System;
using System.Collections.Generic;
using System.Text;
using NORVOLOR.Interop.HDF.HDF5;
using System.Runtime.InteropServices;

namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Represents a HDF5 group. Container for datasets.
    /// </summary>
    public class HDF5Group
    {
        private long lcplId;
        private long gcplId;
        private long gaplId;
        private List<HDF5Dataset> datasets;
        private List<HDF5Attribute> attributes;
        private List<HDF5Group> groups;

        /// <summary>
        /// These are static, so all groups in the process share them; concurrent or overlapping
        /// CreateAll or ReadAll runs mix their progress counts.
        /// </summary>
        private static DateTime? writeAllStartTime;
        private static DateTime? readAllStartTime;
        private static int createAllGroupsCount;
        private static int readAllGroupsCount;
        private static int createAllIndex;
        private static int readAllIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="HDF5Group"/> class.
        /// </summary>
        public HDF5Group(string name,
            long lcplId = 0, long gcplId = 0, long gaplId = 0)
        {
            // Names are joined directly onto the parent path, so a nested name needs its own
            // leading separator, for example "/Header".
            this.Name = name;
            this.lcplId = lcplId;
            this.gcplId = gcplId;
            this.gaplId = gaplId;
            this.datasets = new List<HDF5Dataset>();
            this.attributes = new List<HDF5Attribute>();
            // Any new group, including one added while a run is in progress, resets the shared
            // progress start times.
            writeAllStartTime = null;
            readAllStartTime = null;
        }

        /// <summary>
        /// Adds a new HDF5 group.
        /// </summary>
        /// <param name="name">The group name.</param>
        /// <param name="lcplId">[optional] A link creation property list if one is specified.</param>
        /// <param name="gcpId">[optional] A group creation property list if one is specified.</param>
        /// <param name="gapl_id">[optional] A group access property list if one is specified.</param>
        /// <returns>An instance of the added <see cref="HDF5Group"/> type if added.</returns>
        public HDF5Group AddGroup(string name,
            long lcplId = 0, long gcpId = 0, long gapl_id = 0)
        {
            var hdf5Group = new HDF5Group(name, lcplId, gcpId, gapl_id);
            if (this.groups == null)
            {
                this.groups = new List<HDF5Group>();
            }
            this.groups.Add(hdf5Group);
            return hdf5Group;
        }

        /// <summary>
        /// Gets the full name of the HDF5 group.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the collection of HDF5 datasets.
        /// </summary>
        public IList<HDF5Dataset> Datasets
        {
            get
            {
                if (this.datasets == null)
                {
                    this.datasets = new List<HDF5Dataset>();
                }
                return this.datasets;
            }
        }

        /// <summary>
        /// Gets the collection of HDF5 groups.
        /// </summary>
        public IList<HDF5Group> Groups
        {
            get
            {
                if (this.groups == null)
                {
                    this.groups = new List<HDF5Group>();
                }
                return this.groups;
            }
        }

        /// <summary>
        /// Gets the collection of HDF5 attributes.
        /// </summary>
        public IList<HDF5Attribute> Attributes
        {
            get
            {
                if (this.attributes == null)
                {
                    this.attributes = new List<HDF5Attribute>();
                }
                return this.attributes;
            }
        }

        /// <summary>
        /// Adds and returns a HDF5 single floating-point precision dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, float[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            // This uses the field directly. It is set in the constructor, so it is not null unless
            // something else clears it.
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 single floating-point precision dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, float[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 long 64-bit integer dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, long[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 long 64-bit integer dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, long[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 short 16-bit integer dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, short[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 short 16-bit integer dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, short[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 unsigned short 16-bit integer dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, ushort[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 unsigned short 16-bit integer dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, ushort[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 32-bit signed integer dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, int[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 32-bit signed integer dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, int[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 string dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, string[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 string dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, string[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 byte (unsigned 8-bit integers) dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, byte[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a HDF5 byte (unsigned 8-bit integers) dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, byte[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a bool (8-bit enumeration) dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, bool[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds and returns a bool (8-bit enumeration) dataset rectangle.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 2D rectangle of values to add.</param>
        public HDF5Dataset AddDataset(string name, bool[,] values)
        {
            var dataset = new HDF5Dataset(name, values);
            this.datasets.Add(dataset);
            return dataset;
        }

        /// <summary>
        /// Adds a 32-bit signed integer attribute.
        /// </summary>
        /// <param name="name">The attribute name.</param>
        /// <param name="value">The attribute value.</param>
        public void AddAttribute(string name, int value)
        {
            var attribute = new HDF5Attribute(name, value);
            this.attributes.Add(attribute);
        }

        /// <summary>
        /// Adds a string attribute.
        /// </summary>
        /// <param name="name">The attribute name.</param>
        /// <param name="value">The attribute string value.</param>
        public void AddAttribute(string name, string value)
        {
            var attribute = new HDF5Attribute(name, value);
            this.attributes.Add(attribute);
        }

        // Creates HDF5 group.
        internal bool Create(long h5LocId, string parentGroupName)
        {
            // Create never overwrites existing data and always writes string names as UTF-8.
            return this.CreateAll(h5LocId, parentGroupName, false, true);
        }
        
        // Creates HDF5 group.
        internal bool CreateAll(long h5LocId, string parentGroupName, bool overwriteData, bool isUTF8, EventHandler<HDF5ProgressEventArgs> progressChanged = null)
        {
            long thisGroupId = 0;
            // For example, a parent "/Analyses" and a name "/A1" give "/Analyses/A1". No separator
            // is added.
            var groupName = parentGroupName + this.Name;
            var result = true;
            // let's create new datasets, and write data to them.
            try
            {
                // An existing group is opened and filled again instead of being recreated, so
                // running CreateAll twice adds to the group rather than failing.
                if (HDF5Group.Exists(h5LocId, groupName, this.gaplId))
                {
                    thisGroupId = HDF5Group.OpenH5Group(h5LocId, groupName, this.gaplId);
                }
                else
                {
                    thisGroupId = HDF5Group.CreateH5Group(h5LocId, groupName, 
                        this.lcplId, this.gcplId, this.gaplId);
                }

                // Process datasets.
                foreach (var dataset in this.datasets)
                {
                    result &= dataset.CreateAll(thisGroupId, groupName, overwriteData, isUTF8);
                }

                // If this group has any groups, process them recursively.
                if (this.groups != null)
                {
                    // Only the first group that has child groups sets the baseline, and the
                    // baseline is that group's direct child count. The baseline is cleared only
                    // when a new HDF5Group is constructed, so a second run on the same groups
                    // keeps the earlier start time.
                    if (!writeAllStartTime.HasValue)
                    {
                        writeAllStartTime = DateTime.Now;
                        HDF5Group.createAllGroupsCount = this.groups.Count;
                        HDF5Group.createAllIndex = 0;
                    }

                    foreach (var group in this.groups)
                    {
                        // Child groups get no progress handler, so only this level reports
                        // progress and deeper levels do not add to the index.
                        result &= group.CreateAll(thisGroupId, groupName, overwriteData, isUTF8);

                        if (progressChanged != null)
                        {
                            HDF5Group.createAllIndex++;
                            var progressTimeSpan = writeAllStartTime.HasValue ? DateTime.Now - writeAllStartTime.Value : TimeSpan.Zero;
                            // Average seconds for each child group so far; for example, 6 s after
                            // 3 groups gives 2 s each.
                            var timeSpentSeconds = progressTimeSpan.TotalSeconds / HDF5Group.createAllIndex;
                            // With 3 groups done out of 4, this gives 75 percent. The value can go
                            // over 100 when the shared index grows past the baseline count.
                            var progressPercentage = (int)(100f * HDF5Group.createAllIndex / HDF5Group.createAllGroupsCount);
                            // At 2 s per group with 1 group remaining, this gives 2 s. The value
                            // goes negative when the index passes the count.
                            var estimatedSecondsToCompletion = (int)(timeSpentSeconds * (HDF5Group.createAllGroupsCount - HDF5Group.createAllIndex));
                            var args = new HDF5ProgressEventArgs(
                                new HDF5Progress(progressPercentage, estimatedSecondsToCompletion));
                            progressChanged.RaiseEvent(this, args);
                        }
                    }
                }

                // Process attributes.
                foreach (var attribute in this.attributes)
                {
                    result &= attribute.CreateAll(thisGroupId, overwriteData, isUTF8);
                }
            }
            catch (Exception ex)
            {
                // Every failure is wrapped, which removes the native error details unless the
                // inner exception is examined.
                throw new HDF5Exception(
                    String.Format(
                       "Unable to create HDF5 Group: " + this.Name), ex);
            }
            finally
            {
                // This also closes the property lists supplied by the caller, so later runs use
                // the default property lists.
                CloseH5Group(thisGroupId);
            }
            return result;
        }

        // Reads HDF5 group.
        internal bool Read(long h5LocId, string parentGroupName)
        {
            return this.ReadAll(h5LocId, parentGroupName);
        }

        // Reads HDF5 group.
        internal bool ReadAll(long h5LocId, string parentGroupName, EventHandler<HDF5ProgressEventArgs> progressChanged = null)
        {
            var groupName = parentGroupName + this.Name;
            // A group missing from the file is skipped without an error, and its children are not
            // visited.
            if (!HDF5Group.Exists(h5LocId, groupName, this.gaplId))
            {
                return false;
            }

            long thisGroupId = 0;
            var result = true;
            // let's read datasets.
            try
            {
                thisGroupId = HDF5Group.OpenH5Group(h5LocId, groupName, this.gaplId);
                
                // Process all datasets.
                foreach (var dataset in this.datasets)
                {
                    result &= dataset.ReadAll(thisGroupId, groupName, out _);
                }

                // If this group has any groups, process them recursively.
                if (this.groups != null)
                {
                    if(!readAllStartTime.HasValue)
                    {
                        readAllStartTime = DateTime.Now;
                        HDF5Group.readAllGroupsCount = this.groups.Count;
                        HDF5Group.readAllIndex = 0;
                    }

                    foreach (var group in this.groups)
                    {
                        result &= group.ReadAll(thisGroupId, groupName);

                        if (progressChanged != null)
                        {
                            HDF5Group.readAllIndex++;
                            var progressTimeSpan = readAllStartTime.HasValue ? DateTime.Now - readAllStartTime.Value : TimeSpan.Zero;
                            var timeSpentSeconds = progressTimeSpan.TotalSeconds / HDF5Group.readAllIndex;
                            var progressPercentage = (int)(100f * HDF5Group.readAllIndex / HDF5Group.readAllGroupsCount);
                            var estimatedSecondsToCompletion = (int)(timeSpentSeconds * (HDF5Group.readAllGroupsCount - HDF5Group.readAllIndex));
                            var args = new HDF5ProgressEventArgs(
                                new HDF5Progress(progressPercentage, estimatedSecondsToCompletion));
                            progressChanged.RaiseEvent(this, args);
                        }
                    }
                }

                // Process all datasets for attributes.
                if (this.attributes != null)
                {
                    foreach (var attribute in this.attributes)
                    {
                        result &= attribute.ReadAll(thisGroupId);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new HDF5Exception(
                    String.Format(
                       "Unable to read HDF5 Group: " + this.Name), ex);
            }
            finally
            {
                CloseH5Group(thisGroupId);
            }
            return result;
        }

        //Checks whether a specified HDF5 group exists.
        internal static bool Exists(long h5LocId, string fullName, long laplId = 0)
        {
            byte[] groupNameUTF = Encoding.UTF8.GetBytes(fullName);
            // A positive result means the link exists; zero means it does not, and a negative
            // value is a native error. Both zero and negative count as not found.
            return (NORVOLOR.HDF5.H5L.exists(h5LocId, groupNameUTF, laplId) > 0);
        }

        //Checks whether a specified HDF5 group exists.
        internal static bool Exists(long h5LocId, byte[] fullName)
        {
            return (NORVOLOR.HDF5.H5L.exists(h5LocId, fullName) > 0);
        }

        //Gets the number of links in a group.
        internal static int GetGroupNumberOfLinks(long h5LocId, string groupFullName)
        {
            int numberOfLinks = -1;
            try
            {
                var groupInfo = new NORVOLOR.HDF5.H5G.info_t();
                byte[] groupNameUTF = Encoding.UTF8.GetBytes(groupFullName);
                // A negative native status is passed through as the return value; otherwise the
                // value is replaced with the link count.
                numberOfLinks = NORVOLOR.HDF5.H5G.get_info_by_name(h5LocId, groupNameUTF, ref groupInfo);
                if (numberOfLinks >= 0)
                {
                    numberOfLinks = (int)groupInfo.nlinks;
                }
            }
            catch (Exception ex)
            {
                throw new HDF5Exception(
                    String.Format(
                       "Error in getting the number of links for HDF5 Group: " + groupFullName), ex);
            }
            return numberOfLinks;
        }

        //Gets a group link names.
        internal static IReadOnlyList<string> GetGroupLinksNames(long h5LocId, string groupFullName)
        {
            List<string> groupNames = null;
            long thisGroupId = 0;
            try
            {
                byte[] groupNameUTF = Encoding.UTF8.GetBytes(groupFullName);
                // When the group cannot be opened, the method returns null, not an empty list.
                thisGroupId = NORVOLOR.HDF5.H5G.open(h5LocId, groupNameUTF);
                if (thisGroupId > 0)
                {
                    groupNames = new List<string>();
                    // The handle keeps the list reachable while native code holds its address
                    // during the iteration.
                    GCHandle dataHandle = GCHandle.Alloc(groupNames);
                    IntPtr opData = (IntPtr)dataHandle;
                    ulong idx = 0;
                    NORVOLOR.HDF5.H5L.iterate(thisGroupId, NORVOLOR.HDF5.H5.index_t.NAME,
                        NORVOLOR.HDF5.H5.iter_order_t.INC, ref idx,
                        delegate (long objectId, IntPtr namePtr, ref NORVOLOR.HDF5.H5L.info_t info, IntPtr data)
                        {
                            var handle = (GCHandle)data;
                            var names = handle.Target as List<string>;

                            int count;

                            /* Get length of name in object's char* string. */
                            for (count = 0; Marshal.ReadByte(namePtr, count) != 0; count++) ;

                            byte[] name = new byte[count];

                            /* Copy the name into managed memory and
                             * add to the name string */
                            Marshal.Copy(namePtr, name, 0, count);

                            names.Add(Encoding.UTF8.GetString(name));

                            // Returning zero tells HDF5 to continue with the next link.
                            return 0;
                        }, opData);
                    // Not reached when iterate throws, so the handle leaks in that case.
                    dataHandle.Free();
                }
            }
            catch (Exception ex)
            {
                throw new HDF5Exception(
                    String.Format(
                       "Error in getting the links names for HDF5 Group: " + groupFullName), ex);
            }
            finally
            {
                if (thisGroupId > 0)
                {
                    NORVOLOR.HDF5.H5G.close(thisGroupId);
                }
            }

            return groupNames;
        }

        // Closes HDF5 group.
        private void CloseH5Group(long h5LocId)
        {
            // Property lists are closed each time the group is closed, and the fields are reset
            // to the default so later runs do not use the closed ids.
            if (this.lcplId > 0)
            {
                NORVOLOR.HDF5.H5P.close(this.lcplId);
                this.lcplId = 0;
            }

            if (this.gcplId > 0)
            {
                NORVOLOR.HDF5.H5P.close(this.gcplId);
                this.gcplId = 0;
            }

            if (this.gaplId > 0)
            {
                NORVOLOR.HDF5.H5P.close(this.gaplId);
                this.gaplId = 0;
            }

            if (h5LocId > 0)
            {
                NORVOLOR.HDF5.H5G.close(h5LocId);
            }
        }

        /// <summary>
        /// Creates a HDF5 group and returns its ID.
        /// </summary>
        private static long CreateH5Group(long h5LocId, string name, long lcplId = 0, long gcplId = 0, long gaplId = 0)
        {
            var group_id = NORVOLOR.HDF5.H5G.create(h5LocId, Encoding.UTF8.GetBytes(name), lcplId, gcplId, gaplId);
            return group_id;
        }

        // Opens a specified H5 group and returns its ID.
        private static long OpenH5Group(long h5LocId, string name, long gaplId = 0)
        {
            return NORVOLOR.HDF5.H5G.open(h5LocId, Encoding.UTF8.GetBytes(name), gaplId);
        }
    }
}
