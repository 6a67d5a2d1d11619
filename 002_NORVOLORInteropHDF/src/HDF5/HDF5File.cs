using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Represents a HDF5 file.
    /// </summary>
    public class HDF5File
    {
        /// <summary>
        /// Handle of the file opened by CreateAll or ReadAll; it stays set after the file is closed
        /// and is overwritten by the next call.
        /// </summary>
        private long h5LocId;

        /// <summary>
        /// Initializes a new instance of the <see cref="HDF5File"/> class.
        /// </summary>
        public HDF5File(string fileName)
        {
            // The name is used as a file system path both for the existence check and for the HDF5
            // open and create calls.
            Name = fileName;
            Groups = new List<HDF5Group>();
            Datasets = new List<HDF5Dataset>();
            Attributes = new List<HDF5Attribute>();
        }

        /// <summary>
        /// Gets the name of this type instance.
        /// </summary>
        public string Name { get; } = string.Empty;

        /// <summary>
        /// Gets or sets the free space threshold in bytes.
        /// </summary>
        public uint FreeSpaceThreshold { get; set; } = 1;

        /// <summary>
        /// Gets or sets whether to use UTF8 encoding to create datasets and group names.
        /// </summary>
        public bool IsUTF8StringFormat { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to print HDF5 errors or not. Default is false.
        /// </summary>
        public bool ErrorPrinting { get; set; }

        /// <summary>
        /// Gets the collection of HDF5 groups.
        /// </summary>
        public IList<HDF5Group> Groups { get; private set; }

        /// <summary>
        /// Gets the collection of HDF5 datasets.
        /// </summary>
        public IList<HDF5Dataset> Datasets { get; private set; }

        /// <summary>
        /// Gets the collection of HDF5 attributes.
        /// </summary>
        public IList<HDF5Attribute> Attributes { get; private set; }

        /// <summary>
        /// Adds and returns a HDF5 single floating-point precision dataset.
        /// </summary>
        /// <param name="name">The dataset folder name (e.g., MyDataFolder/MyStringVariableName).</param>
        /// <param name="values">A 1D array of values to add.</param>
        public HDF5Dataset AddDataset(string name, float[] values)
        {
            var dataset = new HDF5Dataset(name, values);
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Datasets.Add(dataset);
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
            Attributes.Add(attribute);
        }

        /// <summary>
        /// Adds a string attribute.
        /// </summary>
        /// <param name="name">The attribute name.</param>
        /// <param name="value">The attribute string value.</param>
        public void AddAttribute(string name, string value)
        {
            var attribute = new HDF5Attribute(name, value);
            Attributes.Add(attribute);
        }

        /// <summary>
        /// Adds a new HDF5 group.
        /// </summary>
        /// <param name="name">The group name.</param>
        /// <param name="lcplId">[optional] A link creation property list if one is specified.</param>
        /// <param name="gcplId">[optional] A group creation property list if one is specified.</param>
        /// <param name="gaplId">[optional] A group access property list if one is specified.</param>
        /// <returns>An instance of the added <see cref="HDF5Group"/> type if added.</returns>
        public HDF5Group AddGroup(string name,
            long lcplId = 0, long gcplId = 0, long gaplId = 0)
        {
            var hdf5Group = new HDF5Group(name, lcplId, gcplId, gaplId);
            Groups.Add(hdf5Group);
            return hdf5Group;
        }

        /// <summary>
        /// Gets an instance of the HDF5Group type.
        /// NOTE: if one with the name already exists, it will return that.
        /// </summary>
        /// <param name="name">The group full name.</param>
        /// <param name="lcplId">[optional] A link creation property list if one is specified.</param>
        /// <param name="gcplId">[optional] A group creation property list if one is specified.</param>
        /// <param name="gaplId">[optional] A group access property list if one is specified.</param>
        /// <returns>An instance of the <see cref="HDF5Group"/> type if exists or newly created.</returns>
        public HDF5Group AddOrGetGroup(string name,
            long lcplId = 0, long gcplId = 0, long gaplId = 0)
        {
            HDF5Group result;

            // Group names are matched exactly and case-sensitively; when duplicates exist, the
            // first one added is returned and the property list ids passed in are ignored.
            if (Groups.Any(s => s.Name == name))
                result = Groups.FirstOrDefault(s => s.Name == name);
            else
            {
                result = new HDF5Group(name, lcplId, gcplId, gaplId);
                Groups.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Creates a HDF5 file containing previously added datasets and groups.
        /// </summary>
        /// <param name="overwriteData">Whether to overwrite dataset, if one already exists.</param>
        public void CreateAll(bool overwriteData = true)
        {
            // The HDF5 automatic error stack printing is turned off for the whole process, not
            // only for this file, and nothing here turns it back on.
            if (!ErrorPrinting)
            {
                DisableErrorPrinting();
            }

            // Starts as success and is replaced only in the catch block, so the finished event
            // always fires exactly once, with either state.
            var finishedEventArgs = new HDF5CreateAllFinishedEventArgs(
                new HDF5Status(HDF5State.Completed, "CreateAll completed"));

            try
            {
                // An existing file is opened read-write and added to rather than truncated, so
                // objects written earlier stay unless a dataset with the same name is overwritten.
                if (File.Exists(Name))
                {
                    this.h5LocId = OpenH5File(Name, true);
                }
                else
                {
                    this.h5LocId = CreateH5File(Name, FreeSpaceThreshold);
                }

                // HDF5 returns a negative id on failure; zero is also treated as invalid here.
                if (this.h5LocId <= 0)
                {
                    throw new HDF5Exception("HDF5 file could not be created.");
                }

                // Groups are written before root datasets and attributes. A failure in any group
                // ends the whole run, and later items are not written.
                foreach (var group in Groups)
                {
                    // Only top-level groups receive the progress handler; nested groups are
                    // written without it.
                    group.CreateAll(this.h5LocId, string.Empty, overwriteData, IsUTF8StringFormat, CreateAllProgressChanged);
                }

                foreach (var dataset in Datasets)
                {
                    // Boolean results are discarded here, so a dataset that fails without throwing
                    // still reports Completed.
                    dataset.CreateAll(this.h5LocId, string.Empty, overwriteData, IsUTF8StringFormat);
                }

                foreach (var attribute in Attributes)
                {
                    attribute.CreateAll(this.h5LocId, overwriteData, IsUTF8StringFormat);
                }
            }
            catch (Exception ex)
            {
                finishedEventArgs = new HDF5CreateAllFinishedEventArgs
                    (new HDF5Status(HDF5State.Error, "CreateAll failed", ex));
            }
            finally
            {
                // Runs even when the open failed; CloseH5File skips ids that are not positive.
                CloseH5File(this.h5LocId);
                // Handlers run after the file is closed, so they can reopen the same file.
                this.CreateAllFinished.RaiseEvent(this, finishedEventArgs);
            }
        }

        /// <summary>
        /// Reads a HDF5 file containing datasets and groups.
        /// </summary>
        public void ReadAll()
        {
            if (!ErrorPrinting)
            {
                DisableErrorPrinting();
            }

            var finishedEventArgs = new HDF5ReadAllFinishedEventArgs(
                new HDF5Status(HDF5State.Completed, "ReadAll completed"));

            try
            {
                // Throwing here instead of returning lets a missing file be reported through the
                // same Error status path.
                if (!File.Exists(Name))
                {
                    throw new HDF5Exception("The specified file doesn't exist.");
                }

                // Opened read-only, so ReadAll cannot change the file.
                this.h5LocId = OpenH5File(Name);

                if (this.h5LocId <= 0)
                {
                    throw new HDF5Exception("HDF5 file could not be openned.");
                }

                foreach (var group in Groups)
                {
                    // Groups that are missing from the file return false instead of throwing, and
                    // that result is ignored here, so missing groups do not cause ReadAll to fail.
                    group.ReadAll(this.h5LocId, string.Empty, this.ReadAllProgressChanged);
                }

                foreach (var dataset in Datasets)
                {
                    // Each dataset is read into the instances already registered; the outgoing
                    // value is not used.
                    dataset.ReadAll(this.h5LocId, string.Empty, out _);
                }

                foreach (var attribute in Attributes)
                {
                    attribute.ReadAll(this.h5LocId);
                }
            }
            catch (Exception ex)
            {
                finishedEventArgs = new HDF5ReadAllFinishedEventArgs
                    (new HDF5Status(HDF5State.Error, "ReadAll failed", ex));
            }
            finally
            {
                CloseH5File(this.h5LocId);
                this.ReadAllFinished.RaiseEvent(this, finishedEventArgs);
            }
        }

        /// <summary>
        /// Executes after each HDF5 group written to file indicated progress.
        /// </summary>
        public event EventHandler<HDF5ProgressEventArgs> CreateAllProgressChanged;

        /// <summary>
        /// Executes once after all groups and datasets are written to file.
        /// </summary>
        public event EventHandler<HDF5CreateAllFinishedEventArgs> CreateAllFinished;

        /// <summary>
        /// Executes after each HDF5 group is read from file indicated progress.
        /// </summary>
        public event EventHandler<HDF5ProgressEventArgs> ReadAllProgressChanged;

        /// <summary>
        /// Executes once after all groups and datasets are read from file.
        /// </summary>
        public event EventHandler<HDF5ReadAllFinishedEventArgs> ReadAllFinished;

        /// <summary>
        /// Deletes an HDF5 object link.
        /// </summary>
        /// <param name="h5LocId">An identifier for the file, group, or datatype to remove the specified link from a location identifier for a file or group.</param>
        /// <param name="objectFullName">The name of the link to remove.</param>
        public static Boolean DeleteLink(long h5LocId, string objectFullName)
        {
            // Link names are passed to the native call as UTF-8 bytes, so non-ASCII names are
            // kept.
            byte[] linkNameUTF = Encoding.UTF8.GetBytes(objectFullName);
            // A negative native status means failure; zero or more is success.
            return (NORVOLOR.HDF5.H5L.delete(h5LocId, linkNameUTF) >= 0);
        }

        /// <summary>
        /// Close a previously opened HDF5 file.
        /// </summary>
        /// <param name="h5LocId">The HDF5 file unique ID.</param>
        public static void CloseH5File(long h5LocId)
        {
            // Ids that are not positive come from a failed open or create, or were never set, and
            // are never passed to the native close.
            if (h5LocId > 0)
            {
                NORVOLOR.HDF5.H5F.close(h5LocId);
            }
        }

        /// <summary>
        /// Open a HDF5 file for either reading(default) or writing purpose.
        /// </summary>
        /// <param name="fileName">The file name, including a path.</param>
        /// <param name="isReadWriteAccess">Whether to provide read-only or read-write access, default is read-only.</param>
        public static long OpenH5File(
            string fileName,
            bool isReadWriteAccess = false)
        {
            long h5LocId = -1;
            if (isReadWriteAccess)
            {
                h5LocId = NORVOLOR.HDF5.H5F.open(fileName, NORVOLOR.HDF5.H5F.ACC_RDWR);
            }
            else
            {
                h5LocId = NORVOLOR.HDF5.H5F.open(fileName, NORVOLOR.HDF5.H5F.ACC_RDONLY);
            }

            return h5LocId;
        }

        //Creates an HDF5 file.
        private static long CreateH5File(string fileName, uint freeSpaceThreshold)
        {
            // The creation property list is given to H5F.create but not closed here.
            long fileCreationPropertyListId = NORVOLOR.HDF5.H5P.create(NORVOLOR.HDF5.H5P.FILE_CREATE);
            // The FSM_AGGR strategy with persistence on (1) keeps free space tracking in the file;
            // free sections smaller than the threshold in bytes are not tracked.
            _ = NORVOLOR.HDF5.H5P.set_file_space_strategy(fileCreationPropertyListId, 
                NORVOLOR.HDF5.H5F.fspace_strategy_t.FSPACE_STRATEGY_FSM_AGGR, 1, freeSpaceThreshold);
            // ACC_TRUNC empties a file with the same name. The callers in this file use this path
            // only when no such file exists.
            return NORVOLOR.HDF5.H5F.create(fileName, NORVOLOR.HDF5.H5F.ACC_TRUNC, fileCreationPropertyListId);
        }

        // Disables error printing.
        private static void DisableErrorPrinting()
        {
            // Giving a null function pointer to set_auto turns off automatic printing on the
            // default error stack.
            NORVOLOR.HDF5.H5E.set_auto(NORVOLOR.HDF5.H5E.DEFAULT, null, IntPtr.Zero);
        }
    }
}
