using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
  /// <summary>
  /// HDF5 file NORVOLOR specializations
  /// </summary>
  public class H5NORVOLORFile : IDisposable
  {
    #region Constructors

    /// <summary>
    /// Open or create an HDF file
    /// </summary>
    /// <param name="fileName">Full path to the HDF5 filename</param>
    /// <param name="fileOperationType">An HDF5File.FileOperationType enum type code specifying if the file should be <i>created</i> or <i>opened</i> for reading or read/writing.</param>
    public H5NORVOLORFile(string fileName, FileOperationType fileOperationType)
    {
      Name = fileName;
      this.fileOperationType = fileOperationType;
      CreateOrOpenHdf5File();
      if (Hdf5FileId <= 0)
        throw new H5NORVOLORException("Failed to create or open HDF5 file " + fileName);
      // Read acquisition index (required for all operations but create) and initialize
      // the current acquisition index
      ReadAndSetAcquisitionIndices();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Low level HDF5 File Id
    /// </summary>
    internal long Hdf5FileId { get; private set; } = -1;

    /// <summary>
    /// Name of the file with full path
    /// </summary>
    public string Name { get; } = string.Empty;

    /// <summary>
    /// Current acquisition index
    /// </summary>
    public int CurrentAcquisitionIndex { get; set; } = 1;

    #endregion

    #region Members

    // Create file operation (CreateNew, ReadOnly, ReadAndWrite)
    private readonly FileOperationType fileOperationType;

    // EBSD patterns dataset
    private EbsdPatternsDataset patternsDataset;

    // EDS cube dataset
    private EdsSpectrumDataset edsCubeDataset;

    // Free space threshold used when setting the file property
    private readonly uint freeSpaceThreshold = 1;

    // Format version as defined in the file
    private readonly string formatVersion = "7.0";

    #endregion

    /// <summary>
    /// Accessor to acquisition indices
    /// </summary>
    public int[] AcquisitionIndices { get; private set; }

    /// <summary>
    /// Accessor to read acquisition indices type
    /// </summary>
    public IndexType AcquisitionIndicesType { get; private set; }

    #region Methods

    #region General File & Groups Methods

    // Create the file if operation is create, or open for read and write
    private void CreateOrOpenHdf5File()
    {
      // Only the three listed operations set Hdf5FileId; any other value leaves it at -1, so the
      // constructor's check on Hdf5FileId throws.
      switch (fileOperationType)
      {
        case FileOperationType.CreateNew:
        {
          // Create uses H5F.ACC_EXCL, which fails when the file already exists, so any previous
          // file of the same name is removed first.
          File.Delete(Name);
          long fileCreationPropertyList = H5P.create(H5P.FILE_CREATE);
          // The free-space manager and aggregator strategy is set with persistence flag 1 and the
          // threshold held in freeSpaceThreshold, which is 1.
          H5P.set_file_space_strategy(fileCreationPropertyList, H5F.fspace_strategy_t.FSM_AGGR, 1, freeSpaceThreshold);
          Hdf5FileId = H5F.create(Name, H5F.ACC_EXCL, fileCreationPropertyList);
          break;
        }
        case FileOperationType.ReadOnly:
        {
          Hdf5FileId = H5F.open(Name, H5F.ACC_RDONLY);
          break;
        }
        case FileOperationType.ReadAndWrite:
        {
          Hdf5FileId = H5F.open(Name, H5F.ACC_RDWR);
          // Check the file format version and rename the /AZtec group to /Data Processing group if required
          CheckFileVersionAndRenameGroup();
          break;
        }
        default:
          return;
      }
    }

    // Read the acquisition indices into H5NORVOLORFile properties
    private void ReadAndSetAcquisitionIndices()
    {
      // A new file has no /Index yet; WriteRootLevelDatasets has to create it, and until then
      // AcquisitionIndices stays null.
      if (fileOperationType == FileOperationType.CreateNew)
        return;

      // Read dataset
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, "/Index", out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
        throw new H5NORVOLORException("Failed to read dataset /Index");

      // /Index is read as a one-row list of acquisition numbers. Its width is the number of
      // acquisitions; a file with acquisitions 1, 2 and 5 gives width 3.
      AcquisitionIndices = new int[width];
      HDF5Dataset index = new HDF5Dataset("/Index", AcquisitionIndices);
      // Read a single attribute
      index.AddAttribute("Type", string.Empty);
      // Type is optional. isAttributePresent tells whether it was found, and the fallback below
      // depends on it.
      if (!index.ReadAll(Hdf5FileId, string.Empty, out var isAttributePresent))
        throw new H5NORVOLORException("Failed to get the acquisition indices");

      // NORVOLOR 4.0, 7.0: Type attribute not present on /Index dataset (was only present on OIM Tango 1.0)
      //      Fall back to using the Leading dimension attribute Type
      if (isAttributePresent)
      {
        // Get the HDF5Attribute for dataset index1
        var typeAttribute = index.Attributes[0].Value as string;
        // Convert to enum
        AcquisitionIndicesType = EnumConverter.GetEnumValueFromDescription<IndexType>(typeAttribute);
      }
      else
        AcquisitionIndicesType = IndexType.Single;

      // Set the initial acquisition index
      CurrentAcquisitionIndex = AcquisitionIndices[0];
    }

    /// <summary>
    /// Is the provided map acquire identifier the same as the current (root level) file one ?
    /// </summary>
    /// <param name="mapAcquireId">The identifier to be compared</param>
    /// <returns>True if the same</returns>
    public bool IsSameMapAnalysis(string mapAcquireId)
    {
      // A null or empty identifier never matches, even when a header holds an empty string.
      if (string.IsNullOrEmpty(mapAcquireId))
        return false;

      // Inspect Experiment header group in any of the info groups (EBSD, Layered Image, ...) to see if files have same AnalysisUniqueID
      var buffer = new string[1]; // Can't pass a string by reference in C#. Use array instead
      var dataset = new HDF5Dataset("/Analysis Unique Identifier", buffer);
      // Only the first header group that exists is compared. The headers after it are not checked,
      // even when the first one does not match.
      foreach (var path in new[]
               {
                 "/" + CurrentAcquisitionIndex + "/EBSD/Header",
                 "/" + CurrentAcquisitionIndex + "/EDS/Header",
                 "/" + CurrentAcquisitionIndex + "/EDS1/Header",
                 "/" + CurrentAcquisitionIndex + "/Electron Image/Header"
               })
      {
        if (!HDF5Group.Exists(Hdf5FileId, path))
          continue;

        dataset.Read(Hdf5FileId, path);

        return buffer[0] == mapAcquireId;
      }
      return false;
    }

    // Check if /EBSD group is present in the current acquisition
    public bool IsEbsdGroupPresent()
    {
      return HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/EBSD");
    }

    // Check if /EDS group is present in the current acquisition (first detector)
    public bool IsEdsGroupPresent()
    {
      return HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/EDS");
    }

    // Check if /EDS# group is present in the current acquisition for the provided detector
    public bool IsEdsGroupPresent(byte detectorNumber)
    {
      return HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/EDS" + detectorNumber);
    }

    // Check if /EDS/Data/Spectrum Cube group is present in the current acquisition (first detector)
    public bool IsEdsSpectrumGroupPresent()
    {
      return IsEdsGroupPresent() &&
             HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/EDS/Data/Spectrum");
    }

    // Check if /EDS#/Data/Spectrum group is present in the current acquisition for the provided detector
    public bool IsEdsSpectrumGroupPresent(byte detectorNumber)
    {
      return IsEdsGroupPresent(detectorNumber) &&
             HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/EDS" + detectorNumber +
                              "/Data/Spectrum");
    }

    // Check if /Electron Image group is present in the current acquisition
    public bool IsElectronImageGroupPresent()
    {
      return HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/Electron Image");
    }

    // Check if /Data processing group is present in the current acquisition
    public bool IsDataProcessingGroupPresent()
    {
      // A group named /Data Processing is taken as present whatever the format version says.
      if (HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/Data Processing"))
        return true;

      // Adapt to old file format (7.0 release which used /AZtecICE instead of /Data Processing)
      return (ReadFileFormatVersion(out var version) &&
              (version < 2.0f) &&
              HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/AZtecICE"));
    }

    // Check if /Layered Image group is present in the current acquisition
    public bool IsLayeredImageGroupPresent()
    {
      return HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/Layered Image");
    }

    // Check the file version, renaming the /AZtecICE into /Data Processing if its version is 1.0
    private void CheckFileVersionAndRenameGroup()
    {
      // Only files whose version parses to 1.0 or less get the rename. An unreadable version
      // leaves the file unchanged.
      if (!ReadFileFormatVersion(out var current) || (current > 1.0f))
        return;

      // Rename /AZtecICE group if it exists (file format version 1.0)
      var oldPath = "/" + CurrentAcquisitionIndex + "/AZtecICE";
      var newPath = "/" + CurrentAcquisitionIndex + "/Data Processing";
      if (!HDF5Group.Exists(Hdf5FileId, oldPath))
        return;

      // H5L.move renames the link in place, so the group's datasets keep their content under the
      // new name.
      if (H5L.move(Hdf5FileId, oldPath, Hdf5FileId, newPath) < 0)
        throw new H5NORVOLORException("Failed to rename group /AZtecICE into group /Data Processing in HDF5 file " + Name);
    }

    // Get the path of the group Data Processing (2.0 or higher version) or AZtecICE (1.0)
    internal string GetDataProcessingGroupName()
    {
      // This must match the test in IsDataProcessingGroupPresent, or reads would look in one group
      // while existence checks look in the other.
      if (ReadFileFormatVersion(out var current) &&
          (current < 2.0) &&
          HDF5Group.Exists(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/AZtecICE"))
        return "/AZtecICE";

      // 2.0 or higher
      return "/Data Processing";
    }

    /// <summary>
    /// Read optional manufacturer and software version datasets at the root level
    /// </summary>
    /// <param name="manufacturer">Manufacturer name</param>
    /// <param name="softwareVersion">Software version</param>
    public void ReadRootLevelDatasets(out string manufacturer, out string softwareVersion)
    {
      var buffer = new string[1]; // Can't pass a string by reference in C#. Use array instead
      var manufacturerDataset = new HDF5Dataset("/Manufacturer", buffer);
      // Both datasets are optional: a failed read gives null instead of an exception.
      if (manufacturerDataset.Read(Hdf5FileId, string.Empty))
        manufacturer = buffer[0];
      else
        manufacturer = null;

      // A new buffer is used so that a failed read of the version cannot leave the manufacturer
      // string in the array.
      buffer = new string[1];
      var versionDataset = new HDF5Dataset("/Software Version", buffer);
      if (versionDataset.Read(Hdf5FileId, string.Empty))
        softwareVersion = buffer[0];
      else
        softwareVersion = null;
    }

    /// <summary>
    /// Read mandatory file format version dataset at the root level
    /// </summary>
    /// <remarks>
    /// Returns the value as a string since there are no rules on the version format; i.e. 1, 1.0, 1.0.0, 1.0.0.0 and so on
    /// </remarks>
    public string ReadFileFormatVersion()
    {
      var buffer = new string[1]; // Can't pass a string by reference in C#. Use array instead
      var dataset = new HDF5Dataset("/Format Version", buffer);
      // Every file must hold /Format Version, so a missing one is an error, not a null.
      if (!dataset.Read(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Failed to read dataset /Format Version");

      return buffer[0];
    }

    /// <summary>
    /// Read mandatory file format version dataset at the root level
    /// </summary>
    /// <remarks>
    /// Returns the value as a float <b>if</b> the value can be parsed.
    /// </remarks>
    bool ReadFileFormatVersion(out float v)
    {
      // Any failure, either a missing dataset or text such as 1.0.0 that float.Parse rejects,
      // gives false with v set to 0.
      try
      {
        var s = ReadFileFormatVersion();
        // float.Parse uses the invariant culture, so "1.0" reads as 1 whatever the current
        // culture.
        v = float.Parse(s, CultureInfo.InvariantCulture);
        return true;
      }
      catch
      {
        v = 0.0f;
        return false;
      }
    }

    // Update the root level datasets: file format version & versions
    private void UpdateVersions(string manufacturer, string softwareVersion)
    {
      // In a file opened for modification the datasets already exist, so the link is removed
      // before it is created again. In a new file there is nothing to remove.
      var overwrite = fileOperationType == FileOperationType.ReadAndWrite;
      // File Format Version
      if (overwrite)
        HDF5File.DeleteLink(Hdf5FileId, "/Format Version");

      // The format version written is always this library's own formatVersion, not the version
      // read from the file.
      var fileFormatVersion = new HDF5Dataset("/Format Version", new[] { formatVersion });
      if (!fileFormatVersion.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Failed to write dataset /Format Version");

      // Manufacturer
      if (manufacturer != null)
      {
        if (overwrite)
          HDF5File.DeleteLink(Hdf5FileId, "/Manufacturer");

        var manuf = new HDF5Dataset("/Manufacturer", new[] { manufacturer });
        if (!manuf.Create(Hdf5FileId, string.Empty))
          throw new H5NORVOLORException("Failed to write dataset /Manufacturer");
      }

      // Software version 
      if (softwareVersion != null)
      {
        if (overwrite)
          HDF5File.DeleteLink(Hdf5FileId, "/Software Version");

        var swVersion = new HDF5Dataset("/Software Version", new[] { softwareVersion });
        if (!swVersion.Create(Hdf5FileId, string.Empty))
          throw new H5NORVOLORException("Failed to write dataset /Software Version");
      }
    }

    /// <summary>
    /// Write optional manufacturer and software version datasets at the root level
    /// </summary>
    /// <param name="manufacturer">Manufacturer name</param>
    /// <param name="softwareVersion">Software version</param>
    /// <remarks>
    /// Cannot overwrite their value if the file has been open for modification
    /// </remarks>
    public void WriteRootLevelDatasets(string manufacturer, string softwareVersion)
    {
      // When modifying a file, only the version datasets are replaced. /Index and the acquisition
      // indices are left as they are.
      if (fileOperationType == FileOperationType.ReadAndWrite)
      {
        UpdateVersions(manufacturer, softwareVersion);
        return;
      }

      // A new file gets a single-acquisition /Index made from CurrentAcquisitionIndex, which is 1
      // unless the caller changed it.
      WriteRootLevelDatasets(new[] { CurrentAcquisitionIndex }, IndexType.Single, manufacturer, softwareVersion);
    }

    /// <summary>
    /// Write mandatory index root level dataset
    /// </summary>
    /// <param name="index">Index array</param>
    /// <param name="indexType">Index type</param>
    /// <param name="manufacturer">Manufacturer name</param>
    /// <param name="softwareVersion">Software version</param>
    /// <remarks>
    /// Cannot overwrite their value if the file has been open for modification
    /// </remarks>
    public void WriteRootLevelDatasets(int[] index, IndexType indexType, string manufacturer, string softwareVersion)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("WriteRootLevelDatasets error: the file is open for reading only");

      if ((index == null) || index.Length == 0)
        throw new ArgumentException("Cannot write dataset /Index - invalid array provided", nameof(index));

      // Replacing /Index in an existing file means removing the old link first, because Create
      // does not overwrite an existing dataset.
      if (fileOperationType == FileOperationType.ReadAndWrite)
        HDF5File.DeleteLink(Hdf5FileId, "/Index");

      // The indices are copied, so later changes to the caller's array do not change the file
      // state.
      AcquisitionIndices = new int[index.Length];
      Array.Copy(index, AcquisitionIndices, index.Length);
      AcquisitionIndicesType = indexType;
      // Switching to the new index list also resets the current acquisition to its first entry.
      CurrentAcquisitionIndex = index[0]; // first index

      var acquisitionIndices = new HDF5Dataset("/Index", AcquisitionIndices);
      // Save index type using its description
      acquisitionIndices.AddAttribute("Type", EnumConverter.GetDescriptionFromEnumValue(AcquisitionIndicesType));

      if (!acquisitionIndices.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Failed to write dataset /Index");

      // Update the other root datasets
      UpdateVersions(manufacturer, softwareVersion);
    }

    #endregion

    #region Proprietary Group

    /// <summary>
    /// Write a byte dataset named Thumbnail
    /// </summary>
    /// <remarks>
    /// Overwrite existing dataset with the same name.
    /// </remarks>
    /// <param name="thumbnail">Thumbnail, typically a PNG byte array</param>
    public void WriteProprietaryThumbnail(byte[] thumbnail)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var path = "/Proprietary/Thumbnail";
      // The old dataset is removed only when both the group and the dataset exist, so the first
      // write to a file opened for modification still works.
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, "/Proprietary") &&
          HDF5Group.Exists(Hdf5FileId, path))
        HDF5File.DeleteLink(Hdf5FileId, path);

      // /Proprietary is built in memory here and created, or reopened if it exists, by Create.
      var group = new HDF5Group("/Proprietary");
      group.AddDataset("/Thumbnail", thumbnail);
      if (!group.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Failed to write dataset /Thumbnail");
    }

    /// <summary>
    /// Write a byte dataset named Settings
    /// </summary>
    /// <remarks>
    /// Overwrite existing dataset with the same name.
    /// </remarks>
    /// <param name="settings">Proprietary settings from the vendor</param>
    public void WriteProprietarySettings(byte[] settings)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var path = "/Proprietary/Settings";
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, "/Proprietary") &&
          HDF5Group.Exists(Hdf5FileId, path))
        HDF5File.DeleteLink(Hdf5FileId, path);

      var group = new HDF5Group("/Proprietary");
      group.AddDataset("/Settings", settings);
      if (!group.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Failed to write dataset /Settings");
    }

    /// <summary>
    /// Read a byte dataset named Thumbnail
    /// </summary>
    /// <param name="thumbnail">Thumbnail, typically a PNG byte array</param>
    public bool ReadProprietaryThumbnail(out byte[] thumbnail)
    {
      thumbnail = null;
      if (!HDF5Group.Exists(Hdf5FileId, "/Proprietary"))
        return false;

      // A thumbnail stored as anything but a single row, or with width 0, is reported as absent,
      // not as an error.
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, "/Proprietary/Thumbnail", out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
        return false;

      thumbnail = new byte[width];
      var thumbnailDataset = new HDF5Dataset("/Thumbnail", thumbnail);
      if (!thumbnailDataset.Read(Hdf5FileId, "/Proprietary"))
        throw new H5NORVOLORException("Failed to read dataset /Proprietary/Thumbnail");

      return true;
    }

    /// <summary>
    /// Read a byte dataset named Settings
    /// </summary>
    /// <param name="settings">Proprietary settings from the vendor</param>
    public bool ReadProprietarySettings(out byte[] settings)
    {
      settings = null;
      if (!HDF5Group.Exists(Hdf5FileId, "/Proprietary"))
        return false;

      // Same shape rule as for the thumbnail: a single row of at least one byte.
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, "/Proprietary/Settings", out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
        return false;

      settings = new byte[width];
      var settingsDataset = new HDF5Dataset("/Settings", settings);
      if (!settingsDataset.Read(Hdf5FileId, "/Proprietary"))
        throw new H5NORVOLORException("Failed to read dataset /Proprietary/Settings");

      return true;
    }

    #endregion

    #region Data Processing Group

    /// <summary>
    /// Read the value of the Modified dataset in the /Data Processing/Header group
    /// </summary>
    /// <returns>True if present, False if unset, null if absent in the file</returns>
    public bool? ReadModifiedFromDataProcessingHeader()
    {
      // A missing acquisition, a missing processing group or an unreadable dataset all give null,
      // so callers can tell 'absent' from false.
      var spiPath = "/" + CurrentAcquisitionIndex;
      if (!HDF5Group.Exists(Hdf5FileId, spiPath))
        return null;

      // The group name is looked up because a version 1.x file may still use /AZtecICE.
      var pcPath = spiPath + GetDataProcessingGroupName();
      if (!HDF5Group.Exists(Hdf5FileId, pcPath))
        return null;

      var modified = new bool[1];
      var modifiedDataset = new HDF5Dataset("/Modified", modified);
      if (!modifiedDataset.Read(Hdf5FileId, pcPath + "/Header"))
        return null;

      return modified[0];
    }

    /// <summary>
    /// Write the value of the Modified dataset in the /Data Processing/Header group
    /// </summary>
    public void WriteModifiedToDataProcessingHeader(bool modified)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var spiPath = "/" + CurrentAcquisitionIndex;
      // Writes always go to /Data Processing, even when reads would fall back to /AZtecICE in a
      // 1.x file.
      var pcPath = spiPath + "/Data Processing";
      var path = pcPath + "/Header/Modified";

      // Each parent group is checked in turn, because a link can only be removed when its whole
      // path exists.
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, spiPath) &&
          HDF5Group.Exists(Hdf5FileId, pcPath) && HDF5Group.Exists(Hdf5FileId, pcPath + "/Header") &&
          HDF5Group.Exists(Hdf5FileId, path))
        HDF5File.DeleteLink(Hdf5FileId, path);

      var spiGroup = new HDF5Group(spiPath);
      spiGroup.AddGroup("/Data Processing")
              .AddGroup("/Header")
              .AddDataset("/Modified", new[] { modified });
      if (!spiGroup.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Failed to write dataset /Modified");
    }

    #endregion

    #region /EBSD group

    #region Header group

    /// <summary>
    /// Read ebsd header
    /// </summary>
    /// <returns>Ebsd header with all mandatory items or null if missing</returns>
    public EbsdHeader ReadEbsdHeader()
    {
      // Check if Ebsd header group is present
      var groupPath = "/" + CurrentAcquisitionIndex + "/EBSD/Header";
      if (!HDF5Group.Exists(Hdf5FileId, groupPath))
        throw new H5NORVOLORException("Failed to read group " + groupPath);

      // Read the ebsd header
      return EbsdHeader.Read(Hdf5FileId, groupPath);
    }

    /// <summary>
    /// Write ebsd header
    /// </summary>
    /// <param name="header">Ebsd header object</param>
    public void WriteEbsdHeader(EbsdHeader header)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      // Create the /EBSD/Header group
      var rootGroup = new HDF5Group("/" + CurrentAcquisitionIndex);
      // Chained AddGroup calls return the inner group, so headerGroup refers to /EBSD/Header while
      // rootGroup keeps the whole tree.
      var headerGroup = rootGroup.AddGroup("/EBSD").AddGroup("/Header");
      // Populate the generic header
      header.PopulateHDF5Group(ref headerGroup);
      
      // Write the group
      if (!rootGroup.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("EBSD Header group was not successfully written");
    }

    #endregion

    #region Phases group

    /// <summary>
    /// Read ebsd phases information from either /EBSD or /Data Processing group
    /// </summary>
    /// <param name="group">Group type: either H5NORVOLORGroupType.EBSD or H5NORVOLORGroupType.DataProcessing</param>
    /// <returns>Read-only collection of phase information</returns>
    public IReadOnlyList<PhaseInformation> ReadEbsdPhasesFromHeader(H5NORVOLORGroupType group)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Header/Phases";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += GetDataProcessingGroupName() + "/Header/Phases";
      else
        throw new H5NORVOLORException($"{group} Header group does not contain Phases");

      // Ensure Phases group exists
      if (!HDF5Group.Exists(Hdf5FileId, path))
        throw new H5NORVOLORException("Group " + path + " was not found");

      // Ensure there is at least a phase created
      var phaseNames = HDF5Group.GetGroupLinksNames(Hdf5FileId, path);
      // An empty Phases group is treated as an error, not as an empty list.
      if ((phaseNames == null) || (phaseNames.Count == 0))
        throw new H5NORVOLORException("Group " + path + " does not contain any phase");

      return PhaseInformation.Read(Hdf5FileId, path, phaseNames);
    }

    /// <summary>
    /// Write ebsd phases information to either /EBSD or /Data Processing group
    /// </summary>
    /// <param name="group">Group type: either H5NORVOLORGroupType.EBSD or H5NORVOLORGroupType.DataProcessing</param>
    /// <param name="phases">Read-only collection of phase information</param>
    public void WriteEbsdPhasesToHeader(H5NORVOLORGroupType group, IReadOnlyCollection<PhaseInformation> phases)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      if ((phases == null) || (phases.Count == 0))
        throw new ArgumentException("Phases must contain at least one PhaseInformation", nameof(phases));

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      switch (group)
      {
        // Existing EBSD phases are not deleted first; only the Data Processing branch replaces an
        // earlier Phases group.
        case H5NORVOLORGroupType.EBSD:
          path = "/EBSD";
          break;
        case H5NORVOLORGroupType.DataProcessing:
          path = "/Data Processing";
          // The whole Phases group is removed, so phases that are not in the new collection do not
          // survive.
          var pathToDelete = root.Name + path + "/Header/Phases";
          if ((fileOperationType == FileOperationType.ReadAndWrite) &&
              HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, root.Name + path + "/Header") &&
              HDF5Group.Exists(Hdf5FileId, pathToDelete))
            HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
          break;
        default:
          throw new H5NORVOLORException($"Group {group} does not contain Ebsd Phases");
      }

      // Create the /(EBSD or Data Processing)/Header/Phases group
      var phasesGroup = root.AddGroup(path).AddGroup("/Header").AddGroup("/Phases");
      // Populate only with datasets that have valid data
      PhaseInformation.PopulateHDF5Group(ref phasesGroup, phases);

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Phases group was not successfully written to " + path + "/Header");
    }

    #endregion

    #region Sample Direction and Orientation Group

    /// <summary>
    /// Read sample direction datasets from /Data Processing/Header
    /// </summary>
    /// <param name="primaryDirectionLabels">PDL containing the 3 values</param>
    /// <param name="surfaceDirectionLabels">SDL containing the 3 values</param>
    /// <returns>True if read</returns>
    public bool ReadSampleDirectionLabelsFromHeader(out string[] primaryDirectionLabels, out string[] surfaceDirectionLabels)
    {
      var rootPath = "/" + CurrentAcquisitionIndex + "/Data Processing";
      var headerPath = rootPath + "/Header";
      primaryDirectionLabels = new string[3];
      surfaceDirectionLabels = new string[3];
      // Ensure /Data Processing and its Header and dataset exist
      if (!HDF5Group.Exists(Hdf5FileId, rootPath) || !HDF5Group.Exists(Hdf5FileId, headerPath + "/Sample Primary Direction Labels") ||
          !HDF5Group.Exists(Hdf5FileId, headerPath + "/Sample Surface Direction Labels"))
        return false;

      // Read the datasets
      var primaryLabelsDataset = new HDF5Dataset("/Sample Primary Direction Labels", primaryDirectionLabels);
      var surfaceLabelsDataset = new HDF5Dataset("/Sample Surface Direction Labels", surfaceDirectionLabels);

      if (!primaryLabelsDataset.Read(Hdf5FileId, headerPath))
        throw new H5NORVOLORException("Failed to read dataset " + headerPath + "/Sample Primary Direction Labels");

      if (!surfaceLabelsDataset.Read(Hdf5FileId, headerPath))
        throw new H5NORVOLORException("Failed to read dataset " + headerPath + "/Sample Surface Direction Labels");

      return true;
    }

    /// <summary>
    /// Write sample direction datasets to /Data Processing/Header and delete existing datasets if present
    /// </summary>
    /// <param name="primaryDirectionLabels">PDL containing the 3 values</param>
    /// <param name="surfaceDirectionLabels">SDL containing the 3 values</param>
    public void WriteSampleDirectionLabelsToHeader(string[] primaryDirectionLabels, string[] surfaceDirectionLabels)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      if ((primaryDirectionLabels == null) || (primaryDirectionLabels.Length != 3))
        throw new ArgumentException("Primary Direction Labels array must contain exactly 3 elements", nameof(primaryDirectionLabels));

      if ((surfaceDirectionLabels == null) || (surfaceDirectionLabels.Length != 3))
        throw new ArgumentException("Surface Direction Labels array must contain exactly 3 elements", nameof(surfaceDirectionLabels));

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var rootPath = root.Name + "/Data Processing";
      var primaryPath = rootPath + "/Header/Sample Primary Direction Labels";
      var surfacePath = rootPath + "/Header/Sample Surface Direction Labels";

      // Each label dataset is removed on its own, so a file that holds only one of them can still
      // be rewritten.
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, rootPath) && HDF5Group.Exists(Hdf5FileId, rootPath + "/Header"))
      {
        if (HDF5Group.Exists(Hdf5FileId, primaryPath))
          HDF5File.DeleteLink(Hdf5FileId, primaryPath);

        if (HDF5Group.Exists(Hdf5FileId, surfacePath))
          HDF5File.DeleteLink(Hdf5FileId, surfacePath);
      }

      // This always writes under /Data Processing, whatever name the file's format version would
      // select on read.
      var dataProcessingGroup = root.AddGroup("/Data Processing").AddGroup("/Header");
      dataProcessingGroup.AddDataset("/Sample Primary Direction Labels", primaryDirectionLabels);
      dataProcessingGroup.AddDataset("/Sample Surface Direction Labels", surfaceDirectionLabels);

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("/Sample Primary Direction Labels and /Sample Surface Direction Labels datasets were " +
          "not successfully written");
    }

    // Read Specimen Symmetry dataset
    /// <summary>
    /// Read specimen symmetry dataset in /Data Processing/Header or in /EBSD/Header
    /// </summary>
    /// <returns>The specimen symmetry or null</returns>
    public SpecimenSymmetryType? ReadSpecimenSymmetryFromHeader()
    {
      SpecimenSymmetryType? value = null;
      // The dataset could exist under both groups /EBSD/Header and /Data Processing/Header, but Data Processing has priority
      // There was no consistency between those 2 datasets (signed vs unsigned and numeric value versus the string description)
      var buffer = new string[1]; // Can't pass a string by reference in C#. Use array instead
      // This stays false when the Data Processing group is missing, so the EBSD fallback below is
      // used.
      bool canRead = false;
      // The Data Processing group stores the symmetry as the enum name text, while the EBSD header
      // stores it as a number.
      var path = "/" + CurrentAcquisitionIndex + GetDataProcessingGroupName();
      if (HDF5Group.Exists(Hdf5FileId, path))
      {
        var preferred = new HDF5Dataset("/Specimen Symmetry", buffer);
        canRead = preferred.Read(Hdf5FileId, path + "/Header");
      }

      // Wrong: fall back to /EBSD/Header
      if (canRead && Enum.IsDefined(typeof(SpecimenSymmetryType), buffer[0]))
        value = (SpecimenSymmetryType)Enum.Parse(typeof(SpecimenSymmetryType), buffer[0]);
      else
      {
        var numBuffer = new int[1];
        path = "/" + CurrentAcquisitionIndex + "/EBSD";
        if (HDF5Group.Exists(Hdf5FileId, path))
        {
          var fallBack = new HDF5Dataset("/Specimen Symmetry", numBuffer);
          canRead = fallBack.Read(Hdf5FileId, path + "/Header");
        }

        // With no EBSD group, canRead is still false from above, so the result stays null.
        if (canRead && Enum.IsDefined(typeof(SpecimenSymmetryType), numBuffer[0]))
          value = (SpecimenSymmetryType)Enum.ToObject(typeof(SpecimenSymmetryType), numBuffer[0]);
      }

      return value;
    }

    // Write Specimen Symmetry dataset
    /// <summary>
    /// Write specimen symmetry dataset in /Data Processing/Header
    /// </summary>
    public void WriteSpecimenSymmetryToHeader(SpecimenSymmetryType type)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var path = root.Name + "/Data Processing";
      var groupPath = path + "/Header/Specimen Symmetry";
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, path) &&
          HDF5Group.Exists(Hdf5FileId, path + "/Header") && HDF5Group.Exists(Hdf5FileId, groupPath))
        HDF5File.DeleteLink(Hdf5FileId, groupPath);

      // The enum name is written as text, so ReadSpecimenSymmetryFromHeader reads it back through
      // Enum.Parse.
      root.AddGroup("/Data Processing").AddGroup("/Header").AddDataset("/Specimen Symmetry", new string[] { type.ToString() });

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Specimen Symmetry dataset was not successfully written");
    }

    /// <summary>
    /// Read specimen orientation Euler and unit datasets in /Data Processing/Header or in /EBSD/Header
    /// </summary>
    public float[] ReadSpecimenOrientationEulerFromHeader()
    {
      var canRead = false;
      float[] value = null;
      var path = "/" + CurrentAcquisitionIndex + GetDataProcessingGroupName();
      if (HDF5Group.Exists(Hdf5FileId, path))
        canRead = EbsdHeader.ReadSpecimenOrientationEulerFromHeader(Hdf5FileId, path + "/Header", out value);

      // Lookup order is the Data Processing header first, then the EBSD header. When neither holds
      // a value, the result is null.
      if (!canRead)
      {
        path = "/" + CurrentAcquisitionIndex + "/EBSD";
        if (HDF5Group.Exists(Hdf5FileId, path))
          canRead = EbsdHeader.ReadSpecimenOrientationEulerFromHeader(Hdf5FileId, path + "/Header", out value);
      }

      return canRead ? value : null;
    }

    /// <summary>
    /// Read scanning rotation angle dataset in /Data Processing/Header or in /EBSD/Header
    /// </summary>
    public float? ReadScanningRotationAngleFromHeader()
    {
      var canRead = false;
      var value = 0.0f;
      var path = "/" + CurrentAcquisitionIndex + GetDataProcessingGroupName();
      if (HDF5Group.Exists(Hdf5FileId, path))
        canRead = EbsdHeader.ReadScanningRotationAngleFromHeader(Hdf5FileId, path + "/Header", out value);

      if (!canRead)
      {
        path = "/" + CurrentAcquisitionIndex + "/EBSD";
        if (HDF5Group.Exists(Hdf5FileId, path))
          canRead = EbsdHeader.ReadScanningRotationAngleFromHeader(Hdf5FileId, path + "/Header", out value);
      }

      return canRead ? value : (float?)null;
    }

    /// <summary>
    /// Write scanning rotation angle and unit datasets in /Data Processing/Header
    /// </summary>
    public void WriteScanningRotationAngleToHeader(float scanningRotationAngle)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var path = root.Name + "/Data Processing";
      var groupPath = path + "/Header/Scanning Rotation Angle";
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, path) &&
          HDF5Group.Exists(Hdf5FileId, path + "/Header") && HDF5Group.Exists(Hdf5FileId, groupPath))
        HDF5File.DeleteLink(Hdf5FileId, groupPath);

      // AddDataset returns the dataset, so the Unit attribute goes on Scanning Rotation Angle, not
      // on the Header group.
      root.AddGroup("/Data Processing").AddGroup("/Header")
          .AddDataset("/Scanning Rotation Angle", new[] { scanningRotationAngle })
          .AddAttribute("Unit", "rad");

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("/Scanning Rotation Angle dataset were not successfully written");
    }

    /// <summary>
    /// Write specimen orientation Euler and unit datasets in /Data Processing/Header
    /// </summary>
    public void WriteSpecimenOrientationEulerToHeader(float[] specimenOrientationEuler)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      if (specimenOrientationEuler == null)
        throw new ArgumentNullException(nameof(specimenOrientationEuler), "Specimen Orientation Euler array is null");

      if (specimenOrientationEuler.Length != 3)
        throw new ArgumentException($"Specimen Orientation Euler array length must be 3, but it is {specimenOrientationEuler.Length}",
          nameof(specimenOrientationEuler));

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var path = root.Name + "/Data Processing";
      var groupPath = path + "/Header/Specimen Orientation Euler";
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, path) &&
          HDF5Group.Exists(Hdf5FileId, path + "/Header") && HDF5Group.Exists(Hdf5FileId, groupPath))
        HDF5File.DeleteLink(Hdf5FileId, groupPath);

      // The three angles are stored as a single row with three columns, not as a flat array of
      // three values.
      root.AddGroup("/Data Processing").AddGroup("/Header")
          .AddDataset("/Specimen Orientation Euler", new float[,] { { specimenOrientationEuler[0], specimenOrientationEuler[1], specimenOrientationEuler[2] } })
          .AddAttribute("Unit", "rad");

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("/Specimen Orientation Euler dataset was not successfully written");
    }


    /// <summary>
    /// Write ebsd static background and flat-fielded patterns to the Header group
    /// </summary>
    /// <param name="height">Pixels count in y</param>
    /// <param name="width">Pixels count in x</param>
    /// <param name="pixels">Static background or flat-fielded pixels</param>
    /// <param name="isUnprocessed">True if writing the unprocessed background</param>
    public void WriteEbsdStaticBackgroundToHeader(int height, int width, byte[] pixels, bool isUnprocessed)
    {
      EbsdStaticBackgroundDataset.CheckInputsValidity(height, width, pixels, isUnprocessed);
      using (var sbDataset = new EbsdStaticBackgroundDataset(Hdf5FileId, CurrentAcquisitionIndex))
      {
        // Create fails when the dataset already exists, and Open then reuses it, provided it has
        // the same dimensions.
        if (!sbDataset.Create(height, width, isUnprocessed))
          if (!sbDataset.Open(height, width, isUnprocessed))
            throw new H5NORVOLORException("Failed to open Static Background dataset");

        sbDataset.WriteData(pixels);
      }
    }

    /// <summary>
    /// Read ebsd static background and flat-fielded patterns from the Header group
    /// </summary>
    /// <param name="height">Pixels count in y</param>
    /// <param name="width">Pixels count in x</param>
    /// <param name="pixels">Byte array to hold the background or flat-field pixels, it must be allocated (not check is performed on this)</param>
    /// <param name="isUnprocessed">True if reading the unprocessed background</param>
    public bool ReadEbsdStaticBackgroundFromHeader(int height, int width, ref byte[] pixels, bool isUnprocessed)
    {
      EbsdStaticBackgroundDataset.CheckInputsValidity(height, width, pixels, isUnprocessed);
      using (var sbDataset = new EbsdStaticBackgroundDataset(Hdf5FileId, CurrentAcquisitionIndex))
      {
        // A background that is missing or has other dimensions returns false instead of throwing.
        if (!sbDataset.Open(height, width, isUnprocessed))
          return false;

        sbDataset.ReadData(ref pixels);
      }

      return true;
    }

    #endregion

    #region Data group

    // Euler

    /// <summary>
    /// Read /Data/Euler in the group provided as input
    /// </summary>
    /// <param name="group">Group to search in: EBSD or Data Processing</param>
    /// <param name="euler1">Euler 1 array, it must be allocated or have a valid size</param>
    /// <param name="euler2">Euler 2 array, it must be allocated or have a valid size</param>
    /// <param name="euler3">Euler 3 array, it must be allocated or have a valid size</param>
    public bool ReadEbsdEuler(H5NORVOLORGroupType group, ref float[] euler1, ref float[] euler2, ref float[] euler3)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Data";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += GetDataProcessingGroupName() + "/Data";
      else
        throw new H5NORVOLORException($"{group} group does not contain Euler");

      // Ensure Data group has Euler dataset
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Euler"))
        return false;

      // Allocate array and read them in
      var rows = euler1.Length;
      if (rows != euler2.Length || rows != euler3.Length)
        throw new H5NORVOLORException("Euler angles arrays are of different size");

      // The file stores one row of three angles per pixel. It is split here into three arrays;
      // with two pixels, row i fills euler1[i], euler2[i] and euler3[i].
      var result = new float[rows, 3];
      var dataset = new HDF5Dataset("/Euler", result);

      // Read the dataset
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Euler");

      for (var i = 0; i < rows; i++)
      {
        euler1[i] = result[i, 0];
        euler2[i] = result[i, 1];
        euler3[i] = result[i, 2];
      }
      return true;
    }

    /// <summary>
    /// Write /Data/Euler in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="euler1">Euler 1 array</param>
    /// <param name="euler2">Euler 2 array</param>
    /// <param name="euler3">Euler 3 array</param>
    public void WriteEbsdEuler(H5NORVOLORGroupType group, float[] euler1, float[] euler2, float[] euler3)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path = "/EBSD";
      else if (group == H5NORVOLORGroupType.DataProcessing)
      {
        path = "/Data Processing";
        var pathToDelete = root.Name + path + "/Data/Euler";
        if ((fileOperationType == FileOperationType.ReadAndWrite) &&
            HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, root.Name + path + "/Data") &&
            HDF5Group.Exists(Hdf5FileId, pathToDelete))
          HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
      }
      else
        throw new H5NORVOLORException($"{group} group does not contain Euler");
      
      // Populate the group
      var rows = euler1.Length;
      if (rows != euler2.Length || rows != euler3.Length)
        throw new H5NORVOLORException("Euler angles arrays are of different size");

      // This packs the three arrays into rows of three angles, the layout ReadEbsdEuler expects.
      var result = new float[rows, 3];
      for (var i = 0; i < rows; i++)
      {
        result[i, 0] = euler1[i];
        result[i, 1] = euler2[i];
        result[i, 2] = euler3[i];
      }

      root.AddGroup(path)
        .AddGroup("/Data")
        .AddDataset("/Euler", result)
        .AddAttribute("Unit", "rad");

      // Write the group & dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Euler dataset was not successfully written");
    }

    // Mean Angular Deviation (MAD)

    /// <summary>
    /// Read /Data/Mean Angular Deviation in the group provided as input
    /// </summary>
    /// <param name="group">Group to search in: EBSD or Data Processing</param>
    /// <param name="mad">MAD array, it must be allocated or have a valid size</param>
    public bool ReadEbsdMeanAngularDeviation(H5NORVOLORGroupType group, ref float[] mad)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Data";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += GetDataProcessingGroupName() + "/Data";
      else
        throw new H5NORVOLORException($"{group} group does not contain Mean Angular Deviation");

      // Ensure Data group has MAD dataset
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Mean Angular Deviation"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Mean Angular Deviation", mad);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Mean Angular Deviation");

      return true;
    }

    /// <summary>
    /// Write /Data/Mean Angular Deviation in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="mad">MAD array</param>
    public void WriteEbsdMeanAngularDeviation(H5NORVOLORGroupType group, float[] mad)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path = "/EBSD";
      else if (group == H5NORVOLORGroupType.DataProcessing)
      {
        path = "/Data Processing";
        var pathToDelete = root.Name + path + "/Data/Mean Angular Deviation";
        if ((fileOperationType == FileOperationType.ReadAndWrite) &&
            HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, root.Name + path + "/Data") &&
            HDF5Group.Exists(Hdf5FileId, pathToDelete))
          HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
      }
      else
        throw new H5NORVOLORException($"{group} group does not contain Mean Angular Deviation");

      // Write the group & dataset
      root.AddGroup(path)
        .AddGroup("/Data")
        .AddDataset("/Mean Angular Deviation", mad)
        .AddAttribute("Unit", "rad");

      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Mean Angular Deviation dataset was not successfully written");
    }

    // Phase

    /// <summary>
    /// Read /Data/Phase in the group provided as input
    /// </summary>
    /// <param name="group">Group to search in: EBSD or Data Processing</param>
    /// <param name="phase">Phase array, it must be allocated or have a valid size</param>
    public bool ReadEbsdPhaseData(H5NORVOLORGroupType group, ref byte[] phase)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Data";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += GetDataProcessingGroupName() + "/Data";
      else
        throw new H5NORVOLORException($"{group} group does not contain Phase");

      // Ensure Data group has Phase dataset
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Phase"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Phase", phase);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Phase");

      return true;
    }

    /// <summary>
    /// Write /Data/Phase in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="phase">Phase array</param>
    public void WriteEbsdPhaseData(H5NORVOLORGroupType group, byte[] phase)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path = "/EBSD";
      else if (group == H5NORVOLORGroupType.DataProcessing)
      {
        path = "/Data Processing";
        var pathToDelete = root.Name + path + "/Data/Phase";
        if ((fileOperationType == FileOperationType.ReadAndWrite) &&
            HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, root.Name + path + "/Data") &&
            HDF5Group.Exists(Hdf5FileId, pathToDelete))
          HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
      }
      else
        throw new H5NORVOLORException($"{group} group does not contain Phase");

      // Write the group & dataset
      root.AddGroup(path).AddGroup("/Data").AddDataset("/Phase", phase);
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Phase dataset was not successfully written");
    }

    // X and Y maps

    /// <summary>
    /// Write /Data/X and Y in the group /EBSD/Data
    /// </summary>
    /// <param name="x">X map array, it must be allocated or have a valid size</param>
    /// <param name="y">Y map array, it must be allocated or have a valid size</param>
    public void WriteEbsdXYData(float[] x, float[] y)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var dataGroup = root.AddGroup("/EBSD")
                          .AddGroup("/Data");
      dataGroup.AddDataset("/X", x).AddAttribute("Unit", "um");
      dataGroup.AddDataset("/Y", y).AddAttribute("Unit", "um");

      // Write the group & dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("EBSD X,Y datasets were not successfully written");
    }

    /// <summary>
    /// Read /Data/X and Y from the group /EBSD/Data
    /// </summary>
    /// <param name="x">X map array, it must be allocated or have a valid size</param>
    /// <param name="y">Y map array, it must be allocated or have a valid size</param>
    public bool ReadEbsdXYData(ref float[] x, ref float[] y)
    {
      // Ensure root group has EBSD/Data with X and Y datasets
      var path = "/" + CurrentAcquisitionIndex + "/EBSD/Data";
      if (!HDF5Group.Exists(Hdf5FileId, path + "/X") || !HDF5Group.Exists(Hdf5FileId, path + "/Y"))
        return false;

      // Read the dataset
      var xDataset = new HDF5Dataset("/X", x);
      var yDataset = new HDF5Dataset("/Y", y);

      if (!xDataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/X");

      if (!yDataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Y");

      return true;
    }

    // Bands

    /// <summary>
    /// Write /Data/Bands dataset in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="bands">Bands array, it must be allocated or have a valid size</param>
    public void WriteEbsdBands(H5NORVOLORGroupType group, byte[] bands)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path = "/EBSD";
      else if (group == H5NORVOLORGroupType.DataProcessing)
      {
        path = "/Data Processing";
        var pathToDelete = root.Name + path + "/Data/Bands";
        if ((fileOperationType == FileOperationType.ReadAndWrite) &&
            HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, root.Name + path + "/Data") &&
            HDF5Group.Exists(Hdf5FileId, pathToDelete))
          HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
      }
      else
        throw new H5NORVOLORException($"{group} group does not contain Bands");

      // Write the group & dataset
      root.AddGroup(path).AddGroup("/Data").AddDataset("/Bands", bands);
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Bands dataset was not successfully written");
    }

    /// <summary>
    /// Read /Data/Bands dataset in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="bands">Bands array, it must be allocated or have a valid size</param>
    public bool ReadEbsdBands(H5NORVOLORGroupType group, ref byte[] bands)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Data";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += "/Data Processing/Data";
      else
        throw new H5NORVOLORException($"{group} group does not contain Bands");

      // Ensure Data group has Bands dataset
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Bands"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Bands", bands);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Bands");

      return true;
    }

    // Band contrast

    /// <summary>
    /// Write /EBSD/Data/Band Contrast dataset
    /// </summary>
    /// <param name="bandContrast">Band Contrast array, it must be allocated or have a valid size</param>
    public void WriteEbsdBandContrast(byte[] bandContrast)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      root.AddGroup("/EBSD")
          .AddGroup("/Data")
          .AddDataset("/Band Contrast", bandContrast);

      // Write the group & dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Band Contrast dataset was not successfully written");
    }

    /// <summary>
    /// Read /EBSD/Data/Band Contrast dataset
    /// </summary>
    /// <param name="bandContrast">Band Contrast array, it must be allocated or have a valid size</param>
    public bool ReadEbsdBandContrast(ref byte[] bandContrast)
    {
      // Ensure Data group has Band Contrast dataset
      var path = "/" + CurrentAcquisitionIndex + "/EBSD/Data";
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Band Contrast"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Band Contrast", bandContrast);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Band Contrast");

      return true;
    }

    // Band slope

    /// <summary>
    /// Write /EBSD/Data/Band Slope dataset
    /// </summary>
    /// <param name="bandSlope">Band Slope array, it must be allocated or have a valid size</param>
    public void WriteEbsdBandSlope(byte[] bandSlope)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      root.AddGroup("/EBSD")
          .AddGroup("/Data")
          .AddDataset("/Band Slope", bandSlope);

      // Write the group & dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Band Slope dataset was not successfully written");
    }

    /// <summary>
    /// Read /EBSD/Data/Band Slope dataset
    /// </summary>
    /// <param name="bandSlope">Band Slope array, it must be allocated or have a valid size</param>
    public bool ReadEbsdBandSlope(ref byte[] bandSlope)
    {
      // Ensure Data group has Band Slope dataset
      var path = "/" + CurrentAcquisitionIndex + "/EBSD/Data";
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Band Slope"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Band Slope", bandSlope);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Band Slope");

      return true;
    }

    // Error

    /// <summary>
    /// Write /Data/Error in the group provided as input. The enum values attributes are saved to reflect
    /// Tango's Analysis Error enum.
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="errorCode">Error code array, it must be allocated or have a valid size</param>
    public void WriteEbsdError(H5NORVOLORGroupType group, byte[] errorCode)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path = "/EBSD";
      else if (group == H5NORVOLORGroupType.DataProcessing)
      {
        path = "/Data Processing";
        var pathToDelete = root.Name + path + "/Data/Error";
        if ((fileOperationType == FileOperationType.ReadAndWrite) &&
            HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, root.Name + path + "/Data") &&
            HDF5Group.Exists(Hdf5FileId, pathToDelete))
          HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
      }
      else
        throw new H5NORVOLORException($"{group} group does not contain Error");

      // Write the group & dataset
      var dataset = root.AddGroup(path)
                        .AddGroup("/Data")
                        .AddDataset("/Error", errorCode);

      // These attributes record the meaning of each error code in the file itself, so the byte
      // values must keep this mapping.
      dataset.AddAttribute("NotAnalyzed", 0);
      dataset.AddAttribute("Success", 1);
      dataset.AddAttribute("NoSolution", 2);
      dataset.AddAttribute("LowBandContrast", 3);
      dataset.AddAttribute("LowBandSlope", 4);
      dataset.AddAttribute("HighMAD", 5);
      dataset.AddAttribute("UnexpectedError", 6);
      dataset.AddAttribute("Replaced", 7);
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Error dataset was not successfully written");
    }

    /// <summary>
    /// Read /Data/Error in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="errorCode">Error array, it must be allocated or have a valid size</param>
    public bool ReadEbsdError(H5NORVOLORGroupType group, ref byte[] errorCode)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Data";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += "/Data Processing/Data";
      else
        throw new H5NORVOLORException($"{group} group does not contain Error");

      // Ensure Data group has Error dataset
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Error"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Error", errorCode);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Error");

      return true;
    }

    // Pattern quality

    /// <summary>
    /// Write /EBSD/Data/Pattern Quality dataset
    /// </summary>
    /// <param name="patternQuality">Pattern Quality array, it must be allocated or have a valid size</param>
    public void WriteEbsdPatternQuality(float[] patternQuality)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      root.AddGroup("/EBSD")
          .AddGroup("/Data")
          .AddDataset("/Pattern Quality", patternQuality);

      // Write the group & dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Pattern Quality dataset was not successfully written");
    }

    /// <summary>
    /// Read /EBSD/Data/Pattern Quality dataset
    /// </summary>
    /// <param name="patternQuality">Pattern Quality array, it must be allocated or have a valid size</param>
    public bool ReadEbsdPatternQuality(ref float[] patternQuality)
    {
      // Ensure Data group has Pattern Quality dataset
      var path = "/" + CurrentAcquisitionIndex + "/EBSD/Data";
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Pattern Quality"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Pattern Quality", patternQuality);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Pattern Quality");

      return true;
    }

    // Pattern center X,Y

    /// <summary>
    /// Write /Data/Pattern Center X,Y in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="patternCenterX">Pattern Center X array, it must be allocated or have a valid size</param>
    /// <param name="patternCenterY">Pattern Center Y array, it must be allocated or have a valid size</param>
    public void WriteEbsdPatternCenterXY(H5NORVOLORGroupType group, float[] patternCenterX, float[] patternCenterY)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path = "/EBSD";
      else if (group == H5NORVOLORGroupType.DataProcessing)
      {
        // The path comes from the format version here, so a 1.x file with /AZtecICE gets its
        // pattern centres written into that group.
        path = GetDataProcessingGroupName();
        var pathToDelete = root.Name + path + "/Data";
        if ((fileOperationType == FileOperationType.ReadAndWrite) &&
            HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, pathToDelete))
        {
          // X and Y are removed one at a time, so a file that holds only one of them can still be
          // rewritten.
          var deletePath = pathToDelete + "/Pattern Center X";
          if (HDF5Group.Exists(Hdf5FileId, deletePath))
            HDF5File.DeleteLink(Hdf5FileId, deletePath);
          deletePath = pathToDelete + "/Pattern Center Y";
          if (HDF5Group.Exists(Hdf5FileId, deletePath))
            HDF5File.DeleteLink(Hdf5FileId, deletePath);
        }
      }
      else
        throw new H5NORVOLORException($"{group} group does not contain Pattern Center X,Y");

      // Write the group & dataset
      var dataGroup = root.AddGroup(path)
                       .AddGroup("/Data");
      dataGroup.AddDataset("/Pattern Center X", patternCenterX);
      dataGroup.AddDataset("/Pattern Center Y", patternCenterY);
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException(
          $"Pattern Center X,Y datasets were not successfully written to {group}{"/Data"} group");
    }

    /// <summary>
    /// Read /Data/Pattern Center X,Y in the group provided as input
    /// </summary>
    /// <param name="group">Group to search in: EBSD or Data Processing</param>
    /// <param name="patternCenterX">Pattern Center X array, it must be allocated or have a valid size</param>
    /// <param name="patternCenterY">Pattern Center Y array, it must be allocated or have a valid size</param>
    public bool ReadEbsdPatternCenterXY(H5NORVOLORGroupType group, ref float[] patternCenterX, ref float[] patternCenterY)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Data";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += GetDataProcessingGroupName() + "/Data";
      else
        throw new H5NORVOLORException($"{group} group does not contain Pattern Center X,Y");

      // Ensure Data group has Pattern Center X,Y datasets
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Pattern Center X") || !HDF5Group.Exists(Hdf5FileId, path + "/Pattern Center Y"))
        return false;

      // Read the dataset
      var xDataset = new HDF5Dataset("/Pattern Center X", patternCenterX);
      var yDataset = new HDF5Dataset("/Pattern Center Y", patternCenterY);
      if (!xDataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Pattern Center X");

      if (!yDataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Pattern Center Y");
      return true;
    }

    // Detector distance

    /// <summary>
    /// Write /Data/Detector Distance dataset in the group provided as input
    /// </summary>
    /// <param name="group">Group to write in: EBSD or Data Processing</param>
    /// <param name="detectorDistance">Detector Distance array, it must be allocated or have a valid size</param>
    public void WriteEbsdDetectorDistance(H5NORVOLORGroupType group, float[] detectorDistance)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      string path;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path = "/EBSD";
      else if (group == H5NORVOLORGroupType.DataProcessing)
      {
        // As with pattern centres, the version-dependent group name is used, so this may write
        // into /AZtecICE.
        path = GetDataProcessingGroupName();
        var pathToDelete = root.Name + path + "/Data/Detector Distance";
        if ((fileOperationType == FileOperationType.ReadAndWrite) &&
            HDF5Group.Exists(Hdf5FileId, root.Name + path) && HDF5Group.Exists(Hdf5FileId, root.Name + path + "/Data") &&
            HDF5Group.Exists(Hdf5FileId, pathToDelete))
          HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
      }
      else
        throw new H5NORVOLORException($"{group} group does not contain Detector Distance");

      // Write the group & dataset
      root.AddGroup(path)
          .AddGroup("/Data")
          .AddDataset("/Detector Distance", detectorDistance);

      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException(
          $"Detector Distance dataset was not successfully written to {group}{"/Data"} group");
    }

    /// <summary>
    /// Read /Data/Detector Distance dataset in the group provided as input
    /// </summary>
    /// <param name="group">Group to search in: EBSD or Data Processing</param>
    /// <param name="detectorDistance">Detector Distance array, it must be allocated or have a valid size</param>
    public bool ReadEbsdDetectorDistance(H5NORVOLORGroupType group, ref float[] detectorDistance)
    {
      var path = "/" + CurrentAcquisitionIndex;
      // Select path
      if (group == H5NORVOLORGroupType.EBSD)
        path += "/EBSD/Data";
      else if (group == H5NORVOLORGroupType.DataProcessing)
        path += GetDataProcessingGroupName() + "/Data";
      else
        throw new H5NORVOLORException($"{group} group does not contain Detector Distance");

      // Ensure Data group has Detector Distance dataset
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Detector Distance"))
        return false;

      // Read the dataset
      var dataset = new HDF5Dataset("/Detector Distance", detectorDistance);
      if (!dataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Detector Distance");

      return true;
    }

    // Beam Position X,Y

    /// <summary>
    /// Write /EBSD/Data/Beam Position X,Y datasets
    /// </summary>
    /// <param name="beamPositionX">Beam Positions X array, it must be allocated or have a valid size</param>
    /// <param name="beamPositionY">Beam Position Y array, it must be allocated or have a valid size</param>
    public void WriteEbsdBeamPositionXY(float[] beamPositionX, float[] beamPositionY)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var dataGroup = root.AddGroup("/EBSD")
                          .AddGroup("/Data");
      dataGroup.AddDataset("/Beam Position X", beamPositionX).AddAttribute("Unit", "um");
      dataGroup.AddDataset("/Beam Position Y", beamPositionY).AddAttribute("Unit", "um");

      // Write the group & dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Beam Position X,Y datasets were not successfully written");
    }

    /// <summary>
    /// Read /EBSD/Data/Beam Position X,Y datasets
    /// </summary>
    /// <param name="beamPositionX">Beam Positions X array, it must be allocated or have a valid size</param>
    /// <param name="beamPositionY">Beam Position Y array, it must be allocated or have a valid size</param>
    public bool ReadEbsdBeamPositionXY(ref float[] beamPositionX, ref float[] beamPositionY)
    {
      // Ensure root group has EBSD/Data with Beam Position X,Y datasets
      var path = "/" + CurrentAcquisitionIndex + "/EBSD/Data";
      if (!HDF5Group.Exists(Hdf5FileId, path + "/Beam Position X") || !HDF5Group.Exists(Hdf5FileId, path + "/Beam Position Y"))
        return false;

      // Read the dataset
      var xDataset = new HDF5Dataset("/Beam Position X", beamPositionX);
      var yDataset = new HDF5Dataset("/Beam Position Y", beamPositionY);

      if (!xDataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Beam Position X");

      if (!yDataset.Read(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read dataset " + path + "/Beam Position Y");

      return true;
    }

    /// <summary>
    /// Check existence of EBSD Data group datasets: Phase X Y Bands Error Euler MAD BC BS 
    /// + optionally Pattern Quality
    /// </summary>
    /// <param name="checkPatternQuality">True to check the presence of the optional Pattern Quality</param>
    public bool EbsdDataGroupDatasetsExist(bool checkPatternQuality)
    {
      var result = false;
      var path = "/" + CurrentAcquisitionIndex + "/EBSD";
      if (!HDF5Group.Exists(Hdf5FileId, path))
        return result;

      path += "/Data";
      // All fourteen datasets must exist; one missing dataset makes the whole check false.
      if (HDF5Group.Exists(Hdf5FileId, path + "/Phase") && HDF5Group.Exists(Hdf5FileId, path + "/X") && HDF5Group.Exists(Hdf5FileId, path + "/Y") &&
          HDF5Group.Exists(Hdf5FileId, path + "/Bands") && HDF5Group.Exists(Hdf5FileId, path + "/Error") && HDF5Group.Exists(Hdf5FileId, path + "/Euler") &&
          HDF5Group.Exists(Hdf5FileId, path + "/Mean Angular Deviation") && HDF5Group.Exists(Hdf5FileId, path + "/Band Contrast") &&
          HDF5Group.Exists(Hdf5FileId, path + "/Band Slope") && HDF5Group.Exists(Hdf5FileId, path + "/Pattern Center X") &&
          HDF5Group.Exists(Hdf5FileId, path + "/Pattern Center Y") && HDF5Group.Exists(Hdf5FileId, path + "/Detector Distance") &&
          HDF5Group.Exists(Hdf5FileId, path + "/Beam Position X") && HDF5Group.Exists(Hdf5FileId, path + "/Beam Position Y"))
        result = true;

      // Check the presence of the optional Pattern Quality dataset
      if (result && checkPatternQuality && !HDF5Group.Exists(Hdf5FileId, path + "/Pattern Quality"))
        result = false;

      return result;
    }

    #endregion

    #region Patterns group

    /// <summary>
    /// Check which ebsd patterns datasets, either <i>Processed</i> or <i>Unprocessed</i>, are present:
    ///   1) Patterns datasets in /EBSD/Data
    ///   2) Static background datasets in /EBSD/Header
    /// </summary>
    /// <param name="processedPatterns">True if Processed Patterns dataset is present in /EBSD/Data</param>
    /// <param name="processedSB">True if Processed Static Background dataset is present in /EBSD/Header</param>
    /// <param name="unprocessedPatterns">True if Unprocessed Patterns dataset is present in /EBSD/Data</param>
    /// <param name="unprocessedSB">True if Unprocessed Static Background dataset is present in /EBSD/Header</param>
    public void EbsdDataGroupPatternsDatasetsExist(
      out bool processedPatterns, out bool processedSB, out bool unprocessedPatterns, out bool unprocessedSB)
    {
      var path = "/" + CurrentAcquisitionIndex + "/EBSD";
      if (!HDF5Group.Exists(Hdf5FileId, path))
      {
        // Without an EBSD group, all four flags are false.
        processedPatterns = processedSB = unprocessedPatterns = unprocessedSB = false;
        return;
      }

      var headerPath = path + "/Header";
      var dataPath = path + "/Data";
      processedPatterns = HDF5Group.Exists(Hdf5FileId, dataPath + "/Processed Patterns");
      processedSB = HDF5Group.Exists(Hdf5FileId, headerPath + "/Processed Static Background");
      unprocessedPatterns = HDF5Group.Exists(Hdf5FileId, dataPath + "/Unprocessed Patterns");
      unprocessedSB = HDF5Group.Exists(Hdf5FileId, headerPath + "/Unprocessed Static Background");
    }

    /// <summary>
    /// Check which low resolution ebsd VFSD datasets, either <i>Processed</i> or <i>Unprocessed</i>, are present:
    ///   1) Patterns datasets in /EBSD/Data
    /// </summary>
    /// <param name="processedVFSDs">True if Processed Virtual Forescatter Detector Images dataset is present in /EBSD/Data</param>
    /// <param name="unprocessedVFSDs">True if Unprocessed Virtual Forescatter Detector Images dataset is present in /EBSD/Data</param>
    public void EbsdDataGroupLowResVFSDImagesDatasetsExist(out bool processedVFSDs, out bool unprocessedVFSDs)
    {
      var path = "/" + CurrentAcquisitionIndex + "/EBSD";
      if (!HDF5Group.Exists(Hdf5FileId, path))
      {
        processedVFSDs = false;
        unprocessedVFSDs = false;
        return;
      }

      var dataPath = path + "/Data";
      processedVFSDs = HDF5Group.Exists(Hdf5FileId, dataPath + "/Processed Virtual Forescatter Detector Images");
      unprocessedVFSDs = HDF5Group.Exists(Hdf5FileId, dataPath + "/Unprocessed Virtual Forescatter Detector Images");
    }

    /// <summary>
    /// Create or open the high or low resolution EBSD patterns dataset: /EBSD/Data/(Un)Processed Patterns
    /// and /EBSD/Data/(Un)Processed Virtual Forescatter Detector Images
    /// </summary>
    /// <param name="numPatterns">Number of high or low resolution patterns</param>
    /// <param name="height">Each pattern height (in pixels)</param>
    /// <param name="width">Each pattern width (in pixels)</param>
    /// <param name="isUnprocessed">Specify whether the patterns/VFSDs are <i>unprocessed</i> or processed</param>
    public EbsdPatternsDataset CreateOpenPatternsDataset(ulong numPatterns, int height, int width, bool isUnprocessed)
    {
      return CreateOpenPatternsDataset(numPatterns, height, width, isUnprocessed, false);
    }

    /// <summary>
    /// Create or open the high or low resolution EBSD patterns dataset: /EBSD/Data/(Un)Processed Patterns
    /// and /EBSD/Data/(Un)Processed Virtual Forescatter Detector Images
    /// </summary>
    /// <param name="numPatterns">Number of high or low resolution patterns</param>
    /// <param name="height">Each pattern height (in pixels)</param>
    /// <param name="width">Each pattern width (in pixels)</param>
    /// <param name="isUnprocessed">Specify whether the VFSDs are <i>unprocessed</i> or processed</param>
    public EbsdPatternsDataset CreateOpenLowResVFSDImagesDataset(ulong numPatterns, int height, int width, bool isUnprocessed)
    {
      return CreateOpenPatternsDataset(numPatterns, height, width, isUnprocessed, true);
    }

    /// <summary>
    /// Create or open the high or low resolution EBSD patterns dataset: /EBSD/Data/(Un)Processed Patterns
    /// and /EBSD/Data/(Un)Processed Virtual Forescatter Detector Images
    /// </summary>
    /// <param name="numPatterns">Number of high or low resolution patterns</param>
    /// <param name="height">Each pattern height (in pixels)</param>
    /// <param name="width">Each pattern width (in pixels)</param>
    /// <param name="isUnprocessed">Specify whether the patterns or VFSDs are <i>unprocessed</i> or processed</param>
    /// <param name="isLowResVFSDs">Specify whether the patterns or are <i>low resolution</i> images</param>
    private EbsdPatternsDataset CreateOpenPatternsDataset(ulong numPatterns, int height, int width, bool isUnprocessed, bool isLowResVFSDs)
    {
      // Only one patterns dataset is kept open at a time, so any previous one is closed before it
      // is replaced.
      if (patternsDataset != null)
        patternsDataset.Dispose();

      if (numPatterns < 1)
        throw new ArgumentException("Number of patterns must be > 0", nameof(numPatterns));

      if (height < 1)
        throw new ArgumentException("Height must be > 0", nameof(height));

      if (width < 1)
        throw new ArgumentException("Width must be > 0", nameof(width));

      patternsDataset = new EbsdPatternsDataset(Hdf5FileId, CurrentAcquisitionIndex);
      var create = false;
      // A read-only file never creates; it goes straight to opening an existing dataset.
      if (fileOperationType != FileOperationType.ReadOnly)
        create = patternsDataset.Create(numPatterns, height, width, isUnprocessed, isLowResVFSDs);

      // Fallback to open
      if (!create)
      {
        // When Create fails (for example because the dataset exists), it is opened and its pattern
        // count must equal the requested one.
        var opened = patternsDataset.Open(height, width, isUnprocessed, isLowResVFSDs, out var nPatterns);
        if (!opened)
        {
          // A dataset that is missing or cannot be opened gives null instead of an exception.
          return null;
        }

        if (nPatterns != numPatterns)
          throw new H5NORVOLORException($"Number of patterns mismatch: expected {numPatterns} but actual {nPatterns}");
      }

      return patternsDataset;
    }

    #endregion

    #region EDS group

    /// <summary>
    /// Read eds header
    /// </summary>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    /// <returns>Eds header with all mandatory items or null if missing</returns>
    public EdsHeader ReadEdsHeader(byte? detectorNumber = null)
    {
      // Check if Eds header group is present
      var groupPath = GetEDSGroupPath(detectorNumber) + "/Header";
      if (!HDF5Group.Exists(Hdf5FileId, groupPath))
        throw new H5NORVOLORException("Failed to read group " + groupPath);

      // Read the eds header
      return EdsHeader.Read(Hdf5FileId, groupPath);
    }

    /// <summary>
    /// Read Eds data sets liveTime, realTime, X and Y in /EDS(#)/Data group
    /// </summary>
    /// <param name="liveTime">Live time dataset (required)</param>
    /// <param name="realTime">Real time dataset (could be null)</param>
    /// <param name="x">X dataset (could be null)</param>
    /// <param name="y">Y dataset (could be null)</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    /// <returns>True if the optional datasets are all present</returns>
    public bool ReadEdsData(ref float[] liveTime, ref float[] realTime, ref float[] x, ref float[] y, byte? detectorNumber)
    {
      // Check if Eds data group is present
      var groupPath = GetEDSGroupPath(detectorNumber) + "/Data";
      if (!HDF5Group.Exists(Hdf5FileId, groupPath))
        throw new H5NORVOLORException("Failed to read group " + groupPath);

      // Read the eds data, liveTime is mandatory
      if (liveTime == null)
        throw new ArgumentNullException(nameof(liveTime), "Live Time array is null");

      // Live time is required; a failed read throws.
      var dataset = new HDF5Dataset("/Live Time", liveTime);
      var ok = dataset.Read(Hdf5FileId, groupPath);
      if (!ok)
      {
        liveTime = null;
        throw new H5NORVOLORException("Failed to read dataset " + dataset.Name);
      }

      // Read the optional real time
      if (realTime != null)
      {
        // Read the eds data
        dataset = new HDF5Dataset("/Real Time", realTime);
        // ok now depends on the real time read, so when realTime is null the result starts from
        // the live time read.
        ok = dataset.Read(Hdf5FileId, groupPath);
        if (!ok)
          realTime = null;
      }

      // We have to cumulate to evaluate if the Spectrum Group is fully present
      var isSpectrumGroupPresent = ok;

      // Read the optional X
      if (x != null)
      {
        // Read the eds data
        dataset = new HDF5Dataset("/X", x);
        ok = dataset.Read(Hdf5FileId, groupPath);
        if (!ok)
          x = null;

        // The result is true only when every dataset that was asked for was read.
        isSpectrumGroupPresent &= ok;
      }

      // Read the optional Y
      if (y != null)
      {
        // Read the eds data
        dataset = new HDF5Dataset("/Y", y);
        ok = dataset.Read(Hdf5FileId, groupPath);
        if (!ok)
          y = null;

        isSpectrumGroupPresent &= ok;
      }

      return isSpectrumGroupPresent;
    }
    /// <summary>
    /// Create or open the EDS cube dataset: /EDS(#)/Data/Spectrum
    /// </summary>
    /// <param name="numChannels">Each pixel EDS spectrum number of channels</param>
    /// <param name="numPixels">Each pixel EDS spectrum length (in pixels)</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    public EdsSpectrumDataset CreateOpenEdsDataCube(ulong numPixels, int numChannels, byte? detectorNumber)
    {
      // As with patterns, only one cube is kept open, and the previous one is closed here.
      if (edsCubeDataset != null)
        edsCubeDataset.Dispose();

      if (numPixels < 1)
        throw new ArgumentException("Number of pixels must be > 0", nameof(numPixels));

      if (numChannels < 1)
        throw new ArgumentException("Number of channels must be > 0", nameof(numChannels));

      edsCubeDataset = new EdsSpectrumDataset(Hdf5FileId, CurrentAcquisitionIndex, detectorNumber);
      var create = false;
      if (fileOperationType != FileOperationType.ReadOnly)
        create = edsCubeDataset.Create((ulong)numChannels, numPixels);

      // Fallback to open
      if (!create)
      {
        var opened = edsCubeDataset.Open(out var nChannels, out var nPixels);
        if (!opened)
          return null;

        if (nPixels != numPixels)
          throw new H5NORVOLORException($"Number of pixel mismatch: expected {numPixels} but actual {nPixels}");
        if (nChannels != (ulong)numChannels)
          throw new H5NORVOLORException($"Number of channels mismatch: expected {numChannels} but actual {nChannels}");
      }

      return edsCubeDataset;
    }

    #region Map group

    /// <summary>
    /// Read element name and weights in /EDS(#)/Data/Maps
    /// </summary>
    /// <param name="groupType">Element, Oxide or Compound EDS map type</param>
    /// <param name="pixelCount">Map current length</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    /// <returns>List of EDS map element</returns>
    public IReadOnlyList<EdsMapElement> ReadEdsMap(EdsDataType groupType, int pixelCount, byte? detectorNumber = null)
    {
      // Check pixel count validity
      if (pixelCount < 1)
        throw new ArgumentOutOfRangeException($"Pixel count of {pixelCount} is invalid", nameof(pixelCount));

      var path = GetEDSGroupPath(detectorNumber);
      // Check if Data/Maps group is present
      if (!HDF5Group.Exists(Hdf5FileId, path))
        return null;

      return EdsMap.Read(Hdf5FileId, path + "/Data", groupType, pixelCount);
    }

    /// <summary>
    /// Write EDS Element, Oxide or Compound map to the EDS/(#)Data/Maps
    /// </summary>
    /// <param name="groupType">Element, Oxide or Compound type</param>
    /// <param name="elements">Element, Oxide or Compound collection</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    public void WriteEdsMap(EdsDataType groupType, IReadOnlyCollection<EdsMapElement> elements, byte? detectorNumber)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      if ((elements == null) || (elements.Count == 0))
        throw new ArgumentException("EDS map elements array is null or empty", nameof(elements));

      // Populate /EDS(#)/Data/Maps
      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var path = "/EDS";
      if (detectorNumber != null)
        path += detectorNumber;
      var eds = root.AddGroup(path).AddGroup("/Data");
      // Populate the EDS group with requested group
      var mapGroup = EdsMap.PopulateHDF5Group(ref eds, groupType, elements);
      // When no map of this type was written, this is treated as an error, not as a silent no-op.
      if (mapGroup.Datasets.Count == 0)
        throw new H5NORVOLORException($"No EDS Map of type {groupType} was written");

      // If Data/Maps/{Element,Oxide,Compound} is present in an existing file opened for modification,
      // delete it
      var pathToDelete = root.Name + path;
      // Only the subgroup that was just populated (Element, Oxide or Compound) is removed. The
      // other map types stay.
      var completePath = pathToDelete + "/Data" + mapGroup.Name;
      if ((fileOperationType == FileOperationType.ReadAndWrite) &&
          HDF5Group.Exists(Hdf5FileId, pathToDelete) && HDF5Group.Exists(Hdf5FileId, pathToDelete + "/Data") &&
          HDF5Group.Exists(Hdf5FileId, completePath))
        HDF5File.DeleteLink(Hdf5FileId, completePath);

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("EDS map group " + mapGroup.Name + " was not successfully written");
    }

    #endregion

    #region Data group

    /// <summary>
    /// Write EDS data sets liveTime, realTime, X and Y in /EDS(#)/Data group
    /// </summary>
    /// <param name="header">EDS header</param>
    /// <param name="liveTime">Live time dataset (required)</param>
    /// <param name="realTime">Real time dataset (could be null)</param>
    /// <param name="x">X dataset (could be null)</param>
    /// <param name="y">Y dataset (could be null)</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    public void WriteEdsHeaderAndData(EdsHeader header, float[] liveTime, float[] realTime, float[] x, float[] y, byte? detectorNumber)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      // Live time is mandatory
      if (liveTime == null)
        throw new ArgumentNullException(nameof(liveTime), "Live Time array is null");

      // Check if existing EDS datasets have a different size
      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var path = "/EDS";
      if (detectorNumber != null)
        path += detectorNumber;
      var pathToDelete = root.Name + path;
      // A changed map size makes the old datasets unusable, so the whole EDS group is removed and
      // rewritten. When the size is the same, existing datasets are reused.
      if ((fileOperationType == FileOperationType.ReadAndWrite) && HDF5Group.Exists(Hdf5FileId, pathToDelete))
      {
        // Compare X and Y array lengths with the existing one's size
        Header.ReadXCellsAndYCells(Hdf5FileId, pathToDelete + "/Header", out var width, out var height);
        if (header.XCells != width || header.YCells != height)
          HDF5File.DeleteLink(Hdf5FileId, pathToDelete);
      }

      var edsGroup = root.AddGroup(path);
      var headerGroup = edsGroup.AddGroup("/Header");
      header.PopulateHDF5Group(ref headerGroup);

      // Every per-pixel array must hold XCells × YCells values; a 10 × 20 map needs 200.
      var length = header.XCells * header.YCells;
      if (liveTime.Length != length)
        throw new ArgumentException($"Live Time array size is {liveTime.Length} but should be {length}",
          nameof(liveTime));

      var dataGroup = edsGroup.AddGroup("/Data");
      dataGroup.AddDataset("/Live Time", liveTime).AddAttribute("Unit", "s");

      // Real time is optional, but we write contents only if provided
      if (realTime != null)
      {
        if (realTime.Length != length)
          throw new ArgumentException($"Real Time array size is {realTime.Length} but should be {length}",
            nameof(realTime));

        dataGroup.AddDataset("/Real Time", realTime).AddAttribute("Unit", "s");
      }

      // X is optional
      if (x != null)
      {
        if (x.Length != length)
          throw new ArgumentException($"X array size is {x.Length} but should be {length}", nameof(x));

        dataGroup.AddDataset("/X", x).AddAttribute("Unit", "um");
      }

      // And Y as well
      if (y != null)
      {
        if (y.Length != length)
          throw new ArgumentException($"Y array size is {y.Length} but should be {length}", nameof(y));

        dataGroup.AddDataset("/Y", y).AddAttribute("Unit", "um");
      }

      // Write the eds data
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("EDS Header or Data datasets were not successfully written");
    }
    #endregion

    #region Spectrum group

    /// <summary>
    /// Write EDS Spectrum in /EDS(#)/Data/Spectrum group
    /// </summary>
    /// <param name="spectrum">Integrated spectrum dataset (could be null)</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    public void WriteEdsSpectrum(int[] spectrum, byte? detectorNumber)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      // Ignore null or empty input
      if ((spectrum == null) || (spectrum.Length == 0))
        return;

      // An integrated spectrum is stored as a cube with exactly one pixel.
      const ulong numPixels = 1;
      // Create eds cube dataset
      using (var cube = new EdsSpectrumDataset(Hdf5FileId, CurrentAcquisitionIndex, detectorNumber))
      {
        var create = cube.Create((ulong)spectrum.Length, numPixels);
        // Fallback to open
        if (!create)
        {
          var opened = cube.Open(out var nChannels, out var nPixels);
          if (!opened)
            throw new H5NORVOLORException("Failed to open Spectrum dataset");

          if (nPixels != numPixels)
            throw new H5NORVOLORException($"Number of pixel mismatch: expected {numPixels} but actual {nPixels}");
          if (nChannels != (ulong)spectrum.Length)
            throw new H5NORVOLORException($"Number of channels mismatch: expected {spectrum.Length} but actual {nChannels}");
        }

        // Write the spectrum
        cube.WriteSingleSpectrum(spectrum, 0);
      }
    }

    /// <summary>
    /// Read EDS Spectrum in /EDS(#)/Data/Spectrum group
    /// </summary>
    /// <param name="spectrum">Integrated spectrum dataset</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    public bool ReadEdsSpectrum(ref int[] spectrum, byte? detectorNumber)
    {
      // The caller sets the channel count by allocating the array. A null or empty array reads
      // nothing.
      if ((spectrum == null) || (spectrum.Length == 0))
        return false;

      const ulong numPixels = 1;
      using (var cube = new EdsSpectrumDataset(Hdf5FileId, CurrentAcquisitionIndex, detectorNumber))
      {
        var ok = cube.Open(out var nChannels, out var nPixels);
        if (!ok)
          return false;

        if (nPixels != numPixels)
          throw new H5NORVOLORException($"Number of pixel mismatch: expected {numPixels} but actual {nPixels}");
        if (nChannels != (ulong)spectrum.Length)
          throw new H5NORVOLORException($"Number of channels mismatch: expected {spectrum.Length} but actual {nChannels}");

        // Read the spectrum
        cube.ReadSingleSpectrum(ref spectrum, 0);
      }

      return true;
    }

    #endregion

    #region Data Sub-group

    /// <summary>
    /// Write an EDS feature in /EDS(#)/Data/Data {Base,Deconvolved}
    /// </summary>
    /// <param name="feature">EDS feature</param>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    public void WriteEdsFeature(EdsFeature feature, byte? detectorNumber)
    {
      // Ignore null input
      if (feature == null)
        return;

      // All checks have been done by the EdsFeature class
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var path = "/EDS";
      if (detectorNumber != null)
        path += detectorNumber;

      var dataGroup = root.AddGroup(path).AddGroup("/Data");
      var eds = feature.PopulateHDF5Group(ref dataGroup, false);
      // Ignore features with empty data
      if (eds.Datasets.Count == 0)
        return;

      // If EDS/(#)/Data/Data {Base,Deconvolved} is present in an existing file opened for modification,
      // delete it
      var pathToDelete = root.Name + path;
      // Only the Base or Deconvolved subgroup named by the feature is replaced.
      var completePath = pathToDelete + "/Data" + eds.Name;
      if ((fileOperationType == FileOperationType.ReadAndWrite) &&
          HDF5Group.Exists(Hdf5FileId, pathToDelete) && HDF5Group.Exists(Hdf5FileId, pathToDelete + "/Data") &&
          HDF5Group.Exists(Hdf5FileId, completePath))
        HDF5File.DeleteLink(Hdf5FileId, completePath);

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("EDS Data sub-group " + eds.Name + " was not successfully written");
    }

    /// <summary>
    /// Read EDS feature in /EDS(#)/Data/Data {Base,Deconvolved}
    /// </summary>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    public EdsFeature ReadEdsFeature(byte? detectorNumber)
    {
      var dataGroupPath = GetEDSGroupPath(detectorNumber);
      if (!HDF5Group.Exists(Hdf5FileId, dataGroupPath))
        return null;

      return EdsFeature.Read(Hdf5FileId, dataGroupPath + "/Data", false);
    }

    /// <summary>
    /// Get the /EDS(#) path
    /// </summary>
    /// <param name="detectorNumber">Detector number or null if undefined</param>
    private string GetEDSGroupPath(byte? detectorNumber)
    {
      var edsPath = "/" + CurrentAcquisitionIndex + "/EDS";
      if (detectorNumber != null)
        edsPath += detectorNumber;

      return edsPath;
    }

    #endregion

    #endregion

    #endregion

    #region Electron Image group

    #region Header group

    /// <summary>
    /// Read electron image header
    /// </summary>
    /// <returns>Electron image header with all mandatory items or null if missing</returns>
    public ElectronImageHeader ReadElectronImageHeader()
    {
      // Check if Electron Image header group is present
      var groupPath = "/" + CurrentAcquisitionIndex + "/Electron Image/Header";

      if (!HDF5Group.Exists(Hdf5FileId, groupPath))
        throw new H5NORVOLORException("Failed to read group " + groupPath);

      // Read the electron image header
      return ElectronImageHeader.Read(Hdf5FileId, groupPath);
    }

    /// <summary>
    /// Write electron image header
    /// </summary>
    /// <param name="header">Electron image header object</param>
    public void WriteElectronImageHeader(ElectronImageHeader header)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      // Create the /Electron Image/Header group
      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var headerGroup = root.AddGroup("/Electron Image")
                         .AddGroup("/Header");
      // Populate the generic header
      header.PopulateHDF5Group(ref headerGroup);

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Electron Image Header group was not successfully written");
    }

    #endregion

    #region Data group

    #region Map/Backscatter group

    /// <summary>
    /// Write electron image{s} to the /Electron Image/Data
    /// </summary>
    /// <param name="groupType">Map or Backscatter type</param>
    /// <param name="images">Electron image collection</param>
    public void WriteElectronImages(ElectronImageType groupType, IReadOnlyCollection<ElectronImage> images)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      if ((images == null) || (images.Count == 0))
        throw new ArgumentException("Electron images array is null or empty", nameof(images));

      // Populate /Electron Image/Data
      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var eigipsData = root.AddGroup("/Electron Image")
        .AddGroup("/Data");
      // Populate EIGIPS image (either BSE or Map)
      var mapBSGroup = ElectronImage.PopulateHDF5Group(ref eigipsData, groupType, images);
      // As with EDS maps, writing no image of the requested type is an error.
      if (mapBSGroup.Datasets.Count == 0)
        throw new H5NORVOLORException($"No Electron Image of type {groupType} was written");

      // If /Electron Image/Data/{Map,Backscaterr} is present in an existing file open for modification,
      // then delete it
      var pathToDelete = "/" + CurrentAcquisitionIndex + "/Electron Image";
      // Only the Map or Backscatter subgroup being written is replaced; the other one stays.
      var completePath = pathToDelete + "/Data" + mapBSGroup.Name;
      if ((fileOperationType == FileOperationType.ReadAndWrite) &&
          HDF5Group.Exists(Hdf5FileId, pathToDelete) && HDF5Group.Exists(Hdf5FileId, pathToDelete + "/Data") &&
          HDF5Group.Exists(Hdf5FileId, completePath))
        HDF5File.DeleteLink(Hdf5FileId, completePath);

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Electron Image group " + mapBSGroup.Name + " was not successfully written");
    }

    /// <summary>
    /// Read electron image{s} in /Electron Image/Data
    /// </summary>
    /// <param name="groupType">Map or Backscatter type</param>
    /// <param name="pixelCount">Backscatter current length</param>
    public IReadOnlyList<ElectronImage> ReadElectronImages(ElectronImageType groupType, int pixelCount)
    {
      // Check if Electron image group is present
      var groupPath = "/" + CurrentAcquisitionIndex + "/Electron Image/Data";
      if (!HDF5Group.Exists(Hdf5FileId, groupPath))
        throw new H5NORVOLORException("Failed to read group " + groupPath);

      return ElectronImage.Read(Hdf5FileId, groupPath, groupType, pixelCount);
    }

    #endregion

    #region Data sub-group

    /// <summary>
    /// Write an Image feature in /Electron Image/Data/Data {Base,Deconvolved}
    /// </summary>
    /// <param name="feature">EDS feature</param>
    public void WriteElectronImageFeature(EdsFeature feature)
    {
      // Ignore null input
      if (feature == null)
        return;

      // All checks have been done by the EdsFeature class
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var dataGroup = root.AddGroup("/Electron Image")
        .AddGroup("/Data");
      var eigips = feature.PopulateHDF5Group(ref dataGroup, true);
      // Ignore features with empty data
      if (eigips.Datasets.Count == 0)
        return;

      // If "/Electron Image/Data/{Data status}" is present in an existing file opened for modification,
      // delete it
      var pathToDelete = "/" + CurrentAcquisitionIndex + "/Electron Image";
      var completePath = pathToDelete + "/Data" + eigips.Name;
      if ((fileOperationType == FileOperationType.ReadAndWrite) &&
          HDF5Group.Exists(Hdf5FileId, pathToDelete) && HDF5Group.Exists(Hdf5FileId, pathToDelete + "/Data") &&
          HDF5Group.Exists(Hdf5FileId, completePath))
        HDF5File.DeleteLink(Hdf5FileId, completePath);

      // Write the group
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Electron Image Data sub-group " + eigips.Name + " was not successfully written");
    }

    /// <summary>
    /// Read an EIGSP feature in /Electron Image/Data/Data {Base,Deconvolved}
    /// </summary>
    public EdsFeature ReadElectronImageFeature()
    {
      var dataGroupPath = "/" + CurrentAcquisitionIndex + "/Electron Image/Data";
      return EdsFeature.Read(Hdf5FileId, dataGroupPath, true);
    }

    #endregion

    #endregion

    #endregion

    #region Layered Image group

    /// <summary>
    /// Return the layer names inside /Layered Image
    /// </summary>
    /// <returns>Null if not present, List of ILayer names otherwise</returns>
    public IReadOnlyList<string> GetLayeredImagesNames()
    {
      if (!IsLayeredImageGroupPresent())
        return null;

      return HDF5Group.GetGroupLinksNames(Hdf5FileId, "/" + CurrentAcquisitionIndex + "/Layered Image");
    }

    /// <summary>
    /// Write a layered image to the group /Layered Image/<paramref name="label"/>
    /// </summary>
    /// <param name="label">Layered image label</param>
    /// <param name="layeredImageHeader">Layered image header</param>
    /// <param name="layeredImageData">Layered image data</param>
    public void WriteLayeredImage(string label, LayeredImageHeader layeredImageHeader,
      LayeredImageData layeredImageData)
    {
      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      if (layeredImageHeader == null)
        throw new ArgumentNullException(nameof(layeredImageHeader), "Layered image header is null");

      if (layeredImageData == null)
        throw new ArgumentNullException(nameof(layeredImageData), "Layered image data is null");

      if (string.IsNullOrEmpty(label))
        throw new ArgumentException("Label is null or empty", nameof(label));

      // Names and weights are stored as two parallel attributes, so their counts must match.
      if (layeredImageData.LayerNames.Count != layeredImageData.LayerWeights.Count)
        throw new H5NORVOLORException("The number of layer names and weights do not match",
          new ArgumentException(
            $"The number of layer names {layeredImageData.LayerNames.Count} and weights {layeredImageData.LayerWeights.Count} must match"));

      // Retrieve data in memory
      var rgbData = layeredImageData.GetRGBData();
      if (rgbData == null)
        throw new H5NORVOLORException("Invalid RGB data", new ArgumentNullException("RGB data is null"));

      // Colour data is pixels × 3 RGB channels.
      if (rgbData.GetLength(1) != 3)
        throw new H5NORVOLORException("Invalid RGB data",
          new ArgumentException("Data has an incorrect number of channels"));

      // A label without a leading slash gets one, so "Phase A" and "/Phase A" refer to the same
      // group.
      if (label[0] != '/')
        label = "/" + label;

      // Create the group
      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var path = "/Layered Image";
      var lcpData = root.AddGroup(path).AddGroup(label);
      var header = lcpData.AddGroup("/Header");
      layeredImageHeader.PopulateHDF5Group(ref header);

      var imgData = lcpData.AddGroup("/Data").AddDataset("/Color", rgbData);
      imgData.AddAttribute("Layers", layeredImageData.LayerNames.ToArray());
      imgData.AddAttribute("Weights", layeredImageData.LayerWeights.ToArray());

      // Write the group then the dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Layered image " + label + " was not successfully written");
    }

    /// <summary>
    /// Read a layered image in the group /Layered Image/<paramref name="label"/> 
    /// </summary>
    /// <param name="label">Layered image label</param>
    /// <param name="layeredImageHeader">Layered image header</param>
    /// <param name="layeredImageData">Layered image data</param>
    public void ReadLayeredImage(string label, out LayeredImageHeader layeredImageHeader, out LayeredImageData layeredImageData)
    {
      if (string.IsNullOrEmpty(label))
        throw new ArgumentException("Label is null or empty", nameof(label));

      if (label[0] != '/')
        label = "/" + label;

      // Check if Layered Image group is present
      var groupPath = "/" + CurrentAcquisitionIndex + "/Layered Image" + label;
      if (!HDF5Group.Exists(Hdf5FileId, groupPath))
        throw new H5NORVOLORException("Failed to read " + groupPath);

      var headerPath = groupPath + "/Header";

      // Read the layered image header: this includes Analysis, Specimen Direction and Orientation Group,
      // Layers & Analysis Header
      layeredImageHeader = LayeredImageHeader.Read(Hdf5FileId, headerPath);

      // Read the layered image data
      layeredImageData = LayeredImageData.Read(Hdf5FileId, groupPath);
    }

    #endregion

    #region Data Reduction Utilities

    /// <summary>
    /// Create a new norvolor file where the EBSD map EBSD data is binned by a factor
    /// </summary>
    /// <param name="fullFileName">Full path to the norvolor file name to create</param>
    /// <param name="binningFactor">Width and height binning factor to apply. Each new pattern is an average of binningFactor(squared) original ones or less</param>
    /// <returns>True if the file was correctly processed and written</returns>
    /// <remarks>
    /// Types supported: Single only
    /// </remarks>
    public bool CreateReducedDataFile(string fullFileName, int binningFactor)
    {
      if (AcquisitionIndicesType != IndexType.Single)
        throw new H5NORVOLORException("Data Binning not supported for " +
                                  EnumConverter.GetDescriptionFromEnumValue(AcquisitionIndicesType) +
                                  " acquisition index type");

      if (!IsEbsdGroupPresent())
        throw new H5NORVOLORException("No EBSD data to reduce");

      if (string.IsNullOrWhiteSpace(fullFileName))
        throw new ArgumentException("Provided filename is invalid", nameof(fullFileName));

      // A factor of 1 would copy the file unchanged, so it is rejected.
      if (binningFactor <= 1)
        throw new ArgumentException("The reduction factor must be greater than 1", nameof(binningFactor));

      // Read EBSD Header
      var rootA = new HDF5Group("/" + CurrentAcquisitionIndex);
      Header.ReadXCellsAndYCells(Hdf5FileId, rootA.Name + "/EBSD/Header", out var width, out var height);
      // The factor must be smaller than both map dimensions. For a 100 × 50 map, factors up to 49
      // are accepted.
      if ((width <= binningFactor) || (height <= binningFactor))
        throw new H5NORVOLORException(
          $"Binning factor {binningFactor} must be smaller than Height and Width of the EBSD map");

      // Open the new file
      var newNorvolorFile = new H5NORVOLORFile(fullFileName, FileOperationType.CreateNew);

      // Create the data reducer
      var reducer = new DataReducer(this, newNorvolorFile, unchecked((uint)binningFactor));
      var ok = reducer.BinData(width, height);

      // Close the newly created file
      H5F.close(newNorvolorFile.Hdf5FileId);
      return ok;
    }

    /// <summary>
    /// Create a new norvolor file where the EBSD map EBSD data is cropped to a new area
    /// </summary>
    /// <param name="fullFileName">Full path to the norvolor file name to create</param>
    /// <param name="offsetX">The X offset in pixel to start the cropping</param>
    /// <param name="offsetY">The Y offset in pixel to start the cropping</param>
    /// <param name="widthX">The width in pixel to crop</param>
    /// <param name="heightY">The height in pixel to crop</param>
    /// <param name="bits">The bit array to specify which pixel to keep or not</param>
    /// <returns>True if the file was correctly processed and written</returns>
    /// <remarks>
    /// Types supported: Single only
    /// </remarks>
    public bool CreateReducedDataFile(string fullFileName, int offsetX, int offsetY, int widthX, int heightY, BitArray bits)
    {
      if (AcquisitionIndicesType != IndexType.Single)
        throw new H5NORVOLORException("Data Cropping not supported for " +
                                  EnumConverter.GetDescriptionFromEnumValue(AcquisitionIndicesType) +
                                  " acquisition index type");

      if (!IsEbsdGroupPresent())
        throw new H5NORVOLORException("No EBSD data to reduce");

      if (string.IsNullOrWhiteSpace(fullFileName))
        throw new ArgumentException("Provided filename is invalid", nameof(fullFileName));

      if (offsetX < 0 || offsetY < 0)
        throw new ArgumentException("Offset X,Y must be greater or equal to 0");

      if (widthX < 1 || heightY < 1)
        throw new ArgumentException("Width and Height must be greater than 1");

      // Read EBSD Header
      var rootA = new HDF5Group("/" + CurrentAcquisitionIndex);
      Header.ReadXCellsAndYCells(Hdf5FileId, rootA.Name + "/EBSD/Header", out var width, out var height);
      // The crop must fit inside the map. For a width of 100, offsetX 90 with widthX 10 is
      // accepted and widthX 11 is not.
      if ((offsetY + heightY > height) || (offsetX + widthX > width))
        throw new H5NORVOLORException("Cropping area is outside of the EBSD map Height and Width");

      // Open the new file
      var newNorvolorFile = new H5NORVOLORFile(fullFileName, FileOperationType.CreateNew);

      // Create the data reducer
      var reducer = new DataReducer(this, newNorvolorFile, offsetX, offsetY, widthX, heightY);
      var ok = reducer.CropData(bits, width, height);

      // Close the newly created file
      H5F.close(newNorvolorFile.Hdf5FileId);
      return ok;
    }

    /// <summary>
    /// Create a new norvolor file where the EBSD map phases and Euler angles are replaced
    /// </summary>
    /// <param name="fullFileName">Full path to the norvolor file name to create</param>
    /// <param name="phases">List of tango phases names</param>
    /// <param name="phase">Array of phases indexes, size is WidthX*HeightY</param>
    /// <param name="euler1">Array of Euler angle 1, size is WidthX*HeightY</param>
    /// <param name="euler2">Array of Euler angle 2, size is WidthX*HeightY</param>
    /// <param name="euler3">Array of Euler angle 3, size is WidthX*HeightY</param>
    /// <returns>True if the file was correctly processed and written</returns>
    /// <remarks>
    /// Types supported: Single only
    /// </remarks>
    public bool CreateModifiedDataFile(string fullFileName, IReadOnlyCollection<PhaseInformation> phases,
      byte[] phase, float[] euler1, float[] euler2, float[] euler3)
    {
      if (AcquisitionIndicesType != IndexType.Single)
        throw new H5NORVOLORException("Phases Modification not supported for " +
                                  EnumConverter.GetDescriptionFromEnumValue(AcquisitionIndicesType) +
                                  " acquisition index type");

      if (!IsEbsdGroupPresent())
        throw new H5NORVOLORException("No EBSD data to modify");

      if (string.IsNullOrWhiteSpace(fullFileName))
        throw new ArgumentException("Provided filename is invalid", nameof(fullFileName));

      if ((phases == null) || (phases.Count == 0))
        throw new ArgumentException("Phases must contain at least one PhaseInformation", nameof(phases));

      // Read EBSD Header
      var rootA = new HDF5Group("/" + CurrentAcquisitionIndex);
      Header.ReadXCellsAndYCells(Hdf5FileId, rootA.Name + "/EBSD/Header", out var width, out var height);
      // Every replacement array must hold exactly XCells × YCells values from the EBSD header.
      var length = width * height;
      if ((phase == null) || (phase.Length != length))
        throw new ArgumentException("phase array size in invalid", nameof(phase));

      if ((euler1 == null) || (euler1.Length != length))
        throw new ArgumentException("euler1 array size in invalid", nameof(euler1));

      if ((euler2 == null) || (euler2.Length != length))
        throw new ArgumentException("euler2 array size in invalid", nameof(euler2));

      if ((euler3 == null) || (euler3.Length != length))
        throw new ArgumentException("euler3 array size in invalid", nameof(euler3));

      // Open the new file
      var newNorvolorFile = new H5NORVOLORFile(fullFileName, FileOperationType.CreateNew);

      // Create the data reducer
      var reducer = new DataReducer(this, newNorvolorFile, 1);
      var ok = reducer.ModifyPhasesData(phases, phase, euler1, euler2, euler3);

      // Close the newly created file
      H5F.close(newNorvolorFile.Hdf5FileId);
      return ok;
    }

    /// <summary>
    /// Create a new norvolor file where the EBSD/EDS map EBSD/EDS data is distortion corrected to a new area
    /// </summary>
    /// <param name="fullFileName">Full path to the norvolor file name to create</param>
    /// <param name="relativeOffsetX">The X offset in map step size to start the cropping</param>
    /// <param name="relativeOffsetY">The Y offset in map step size to start the cropping</param>
    /// <param name="widthX">The width in pixel</param>
    /// <param name="heightY">The height in pixel</param>
    /// <param name="stepX">The X map step size</param>
    /// <param name="stepY">The Y map step size</param>
    /// <param name="coordinateMapping">The coordinate mapping for the distortion correction</param>
    /// <returns>True if the file was correctly processed and written</returns>
    /// <remarks>
    /// Types supported: Single only
    /// </remarks>
    public bool CreateDistortionCorrectedDataFile(string fullFileName, float relativeOffsetX, float relativeOffsetY,
      int widthX, int heightY, float stepX, float stepY, ulong[] coordinateMapping)
    {
      if (AcquisitionIndicesType != IndexType.Single)
        throw new H5NORVOLORException("Distortion Correction not supported for " +
                                  EnumConverter.GetDescriptionFromEnumValue(AcquisitionIndicesType) +
                                  " acquisition index type");

      // Detector 1 is checked as well as the unnumbered EDS group, so an acquisition that holds
      // only /EDS1 can still be corrected.
      if (!IsEbsdGroupPresent() && !IsEdsGroupPresent() && !IsEdsGroupPresent(1))
        throw new H5NORVOLORException("No EBSD nor EDS data to correct");

      if (string.IsNullOrWhiteSpace(fullFileName))
        throw new ArgumentException("Provided filename is invalid", nameof(fullFileName));

      if (relativeOffsetX < 0f || relativeOffsetY < 0f)
        throw new ArgumentException("Relative offset X,Y must be greater or equal to 0");

      if (widthX < 1 || heightY < 1)
        throw new ArgumentException("Width and Height must be greater than 0");

      if (stepX < 0 || stepY < 0)
        throw new ArgumentException("Step x,y must be greater than 0");

      // One source index per output pixel. A 30 × 20 output needs 600 entries; widthX × heightY is
      // int arithmetic and can overflow for very large sizes.
      if (coordinateMapping == null || coordinateMapping.Length != widthX * heightY)
        throw new ArgumentException("Coordinate Mapping array size in invalid");

      // Open the new file
      var newNorvolorFile = new H5NORVOLORFile(fullFileName, FileOperationType.CreateNew);

      // Create the data reducer
      var reducer = new DataReducer(this, newNorvolorFile, relativeOffsetX, relativeOffsetY, stepX, stepY);
      var ok = reducer.DistortionCorrectData(widthX, heightY, coordinateMapping);

      // Close the newly created file
      H5F.close(newNorvolorFile.Hdf5FileId);
      return ok;
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Release the open datasets and close the HDF5 file
    /// </summary>
    public void Dispose()
    {
      // Open datasets are closed before the file, so the file closes with no open objects still
      // attached to it.
      if (patternsDataset != null)
      {
        patternsDataset.Dispose();
        patternsDataset = null;
      }

      if (edsCubeDataset != null)
      {
        edsCubeDataset.Dispose();
        edsCubeDataset = null;
      }

      H5F.close(Hdf5FileId);
    }

    #endregion

    #region Analysis Acquire software result group

    /// <summary>
    /// Read all analyses present in the Data Processing group of the norvolor file 
    /// </summary>
    /// <returns>List of analyses in the file or null if there are none</returns>
    /// <remarks>
    /// The list of settings and data is NOT populated by this method
    /// as the list is varying and is used only for user selection
    /// </remarks>
    public IReadOnlyList<Analysis> ReadAllAnalyses()
    {
      // Check existence of Data Processing/Analyses
      var path = "/" + CurrentAcquisitionIndex + GetDataProcessingGroupName() + "/Analyses";
      if (!HDF5Group.Exists(Hdf5FileId, path))
        return null;

      return Analysis.ReadGroups(Hdf5FileId, path);
    }

    #region Read Setting dataset

    /// <summary>
    /// Read a <i>bool</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out bool[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new bool[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>byte</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out byte[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new byte[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>string</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out string[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new string[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>uint</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out int[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new int[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>ushort</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out ushort[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new ushort[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>short</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out short[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new short[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>long</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out long[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new long[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>float</i> dataset from an analysis setting
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="settingName">Setting type (the dataset name)</param>
    /// <param name="settingValues">Dataset array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the settings dataset</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, out float[] settingValues,
      out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header";
      // Open Analysis/Header-{Group Name}/{Setting}
      var settingPath = "/" + EnumConverter.GetDescriptionFromEnumValue(settingName);

      // Get setting dimensions
      if (((HDF5Dataset.GetDataDimensions(Hdf5FileId, path + settingPath, out var width, out var height) != 1) &&
           (height != 1)) ||
          (width < 1))
      {
        settingValues = null;
        unitAttributeValue = null;
        return false;
      }

      settingValues = new float[width];
      var dataset = new HDF5Dataset(settingPath, settingValues);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a special boundaries settings
    /// </summary>
    /// <param name="analysis">Analysis containing the setting</param>
    /// <param name="specialBoundaries">List of special boundaries</param>
    /// <returns>True if the setting is present in the norvolor file</returns>
    public bool ReadAnalysisSetting(Analysis analysis, out IReadOnlyList<SpecialBoundary> specialBoundaries)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Header/Special Boundaries";
      if (!HDF5Group.Exists(Hdf5FileId, path))
      {
        specialBoundaries = null;
        return false;
      }

      // Ensure there is at least the required data sets created
      var specialBoundariesNames = HDF5Group.GetGroupLinksNames(Hdf5FileId, path);
      // A Special Boundaries group with no links is treated as damaged, not as empty.
      if ((specialBoundariesNames == null) || (specialBoundariesNames.Count == 0))
        throw new H5NORVOLORException(
          "Special Boundaries group under " + analysis.GroupName + " exists but its datasets could not be read.");

      specialBoundaries = SpecialBoundary.ReadSpecialBoundaries(Hdf5FileId, path, specialBoundariesNames);
      return true;
    }

    #endregion

    #region Read Data dataset

    /// <summary>
    /// Read a <i>bool</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out bool[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new bool[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>byte</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out byte[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new byte[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a 2D <i>byte</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">2D Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out byte[,] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Get setting dimensions
      var dataName = "/" + EnumConverter.GetDescriptionFromEnumValue(name);
      // The 2D read accepts only a rank-2 dataset. Any other rank gives false with null outputs.
      if (HDF5Dataset.GetDataDimensions(Hdf5FileId, path + dataName, out var width, out var height) != 2)
      {
        data = null;
        unitAttributeValue = null;
        return false;
      }

      // Open Analysis/Data-{Group Name}/{Name}
      data = new byte[width, height];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>string</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out string[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new string[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>uint</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out int[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new int[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>ushort</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out ushort[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new ushort[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>short</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out short[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new short[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>long</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out long[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new long[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Read a <i>float</i> dataset in Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array if found, null otherwise</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if the data is present in the norvolor file</returns>
    public bool ReadAnalysisData(Analysis analysis, AnalysisDataType name, out float[] data, out string unitAttributeValue)
    {
      // Ensure the Analysis exists and has a valid group name
      var path = CheckAnalysisGroupPresent(analysis) + "/Data";
      // Open Analysis/Data-{Group Name}/{Name}
      data = new float[analysis.XCells * analysis.YCells];
      var dataset = new HDF5Dataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      return ReadAnalysisCommon(dataset, path, out unitAttributeValue);
    }

    /// <summary>
    /// Common reading method for an analysis dataset
    /// </summary>
    /// <param name="dataset">Dataset holding output</param>
    /// <param name="path">Dataset path</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <returns>True if all goes well</returns>
    private bool ReadAnalysisCommon(HDF5Dataset dataset, string path, out string unitAttributeValue)
    {
      unitAttributeValue = null;
      // The unit is optional: when it is missing the read still succeeds and the unit stays null.
      if (!dataset.Read(Hdf5FileId, path))
        return false;

      // Read optional unit attribute
      var unit = new HDF5Attribute("Unit", string.Empty);
      if (unit.Read(Hdf5FileId, path + dataset.Name))
      {
        unitAttributeValue = unit.Value as string;
      }

      return true;
    }

    // Check Analysis is not null, has a valid group name and its group is present in the file
    private string CheckAnalysisGroupPresent(Analysis analysis)
    {
      // analysis is null
      if (analysis == null || string.IsNullOrWhiteSpace(analysis.GroupName))
        throw new ArgumentException("Analysis is null or its Group Name is invalid");

      // Open Data Processing/Analysis/{Group Name}
      var path = "/" + CurrentAcquisitionIndex + GetDataProcessingGroupName() + "/Analyses/" + analysis.GroupName;
      // A missing analysis group throws, so the read overloads never return false for a missing
      // analysis.
      if (!HDF5Group.Exists(Hdf5FileId, path))
        throw new H5NORVOLORException("Failed to read group " + path);

      return path;
    }

    #endregion

    #region Write Analysis

    /// <summary>
    /// Write an analysis to the file with its Header group
    /// </summary>
    /// <param name="analysis">Analysis to write</param>
    /// <remarks>
    /// If the analysis exists in the file, its group is deleted and written again (2.7.4)
    /// </remarks>
    public void WriteAnalysis(Analysis analysis)
    {
      // Ensure the Analysis group is present and create or overwrite Analysis/{Group Name}
      GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: true);

      // Complete the group: root group can still be modified to add data
      WriteAnalysisCommon(root, analysisGroup.Name, null, null);
    }

    /// <summary>
    /// Write <i>unsigned int</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, int[] data,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>byte</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">2D Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, byte[,] data,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.GetLength(0), out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>float</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, float[] data,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>long</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, long[] data,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>short</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, short[] data,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>ushort</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, ushort[] data,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>byte</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, byte[] data, string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>bool</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, bool[] data, string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>string</i> dataset in group Analysis/Data-{Group Name}/{Data Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="name">Data name</param>
    /// <param name="data">Data array of size analysis.XCells*analysis.YCells</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Data group is not updated, otherwise
    /// the datatset and its group are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisData(Analysis analysis, AnalysisDataType name, string[] data,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name}
      GetAnalysisGroup(analysis, data.Length, out var root, out var analysisGroup);

      // Write the data
      var dataset = analysisGroup.AddGroup("/Data")
                              .AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(name), data);

      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>float</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, float[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>long</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, long[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>short</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, short[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>ushort</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, ushort[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>int</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, int[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>byte</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, byte[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>bool</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, bool[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write <i>string</i> dataset in group Analysis/Header-{Group Name}/{Setting Name}
    /// </summary>
    /// <param name="analysis">Analysis containing the data</param>
    /// <param name="settingName">Setting name</param>
    /// <param name="settingValues">Setting array with no size constraints</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset</param>
    /// <remarks>
    /// If the analysis exists in the file, its Header group is not updated, otherwise
    /// the Header group and setting datatset are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, AnalysisSettingType settingName, string[] settingValues,
      string unitAttributeValue = null)
    {
      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);
      // Write the setting in Analysis/Header-{Group Name}
      var dataset = headerGroup.AddDataset("/" + EnumConverter.GetDescriptionFromEnumValue(settingName), settingValues);
      // Complete the group
      WriteAnalysisCommon(root, analysisGroup.Name, dataset, unitAttributeValue);
    }

    /// <summary>
    /// Write a special boundaries settings
    /// </summary>
    /// <param name="analysis">Analysis containing the settings</param>
    /// <param name="specialBoundaries">List of special boundaries</param>
    /// <remarks>
    /// If the analysis exists in the file, its Special Boundaries group/path is overwritten, otherwise
    /// the path/group and datasets are written (2.7.4)
    /// </remarks>
    public void WriteAnalysisSetting(Analysis analysis, IReadOnlyCollection<SpecialBoundary> specialBoundaries)
    {
      if ((specialBoundaries == null) || (specialBoundaries.Count == 0))
        throw new ArgumentException("Special Boundaries collection is null or empty");

      // Ensure the Analysis group is present and create or open Analysis/{Group Name} Header group
      var headerGroup = GetAnalysisGroup(analysis, out var root, out var analysisGroup,
        deleteExistingAnalysisGroup: false);

      // Delete Special boundaries group if already present and in read-write mode
      if (fileOperationType == FileOperationType.ReadAndWrite)
      {
        var isPresent =
          IsAnalysisGroupPresent(root.Name, analysisGroup.Name, out var existingPath);
        var specialBoundaryPath = existingPath + "/Header/Special Boundaries";
        if (isPresent && HDF5Group.Exists(Hdf5FileId, specialBoundaryPath))
          HDF5File.DeleteLink(Hdf5FileId, specialBoundaryPath);
      }

      // Add the special boundaries group
      var sbGroup = headerGroup.AddGroup("/Special Boundaries");
      SpecialBoundary.PopulateSpecialBoundariesGroup(ref sbGroup, specialBoundaries);

      // Write all datasets or open them if they exists
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Special Boundaries group was not successfully written in " + analysisGroup.Name +
                                  " analysis");
    }

    /// <summary>
    /// Complete an analysis dataset with its unit and write the root group
    /// </summary>
    /// <param name="rootGroup">Root group containing analysis group</param>
    /// <param name="analysisGroupName">Analysis group name</param>
    /// <param name="dataset">Optional dataset to write, null if none</param>
    /// <param name="unitAttributeValue">Unit attribute of the dataset (if dataset != null)</param>
    private void WriteAnalysisCommon(HDF5Group rootGroup, string analysisGroupName, HDF5Dataset dataset, string unitAttributeValue)
    {
      // Dataset to write ?
      if (!string.IsNullOrEmpty(unitAttributeValue) && dataset != null)
        dataset.AddAttribute("Unit", unitAttributeValue);

      // Write all datasets or open them if they exists
      if (!rootGroup.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Analysis group " + analysisGroupName + " was not successfully written");
    }

    // Get the Analysis group/path on the norvolor file
    private void GetAnalysisGroup(Analysis analysis, int dataArrayLength, out HDF5Group rootGroup, out HDF5Group analysisGroup)
    {
      // A null analysis passes this check and is rejected by the overload below.
      if ((analysis != null) && analysis.XCells * analysis.YCells != dataArrayLength)
        throw new H5NORVOLORException(
          $"Data array length {dataArrayLength} doesn't match the number of pixels in the analysis {analysis.GroupName}");

      // Data writes never delete the analysis; they add to it.
      GetAnalysisGroup(analysis, out rootGroup, out analysisGroup,
        deleteExistingAnalysisGroup: false);
    }

    // Get the Analysis group/path on the norvolor file
    private HDF5Group GetAnalysisGroup(Analysis analysis, out HDF5Group rootGroup, out HDF5Group analysisGroup,
      bool deleteExistingAnalysisGroup = false)
    {
      // Ensure the Analysis exists and has a valid group name
      if (analysis == null || string.IsNullOrWhiteSpace(analysis.GroupName))
        throw new ArgumentException("Analysis is null or its Group Name is invalid");

      if (fileOperationType == FileOperationType.ReadOnly)
        throw new H5NORVOLORException("The file is open for reading only");

      // Select root group path
      rootGroup = new HDF5Group("/" + CurrentAcquisitionIndex);
      var analysesGroup = rootGroup.AddGroup("/Data Processing")
                                .AddGroup("/Analyses");
      // Save measurement path from various analysis objects
      analysisGroup = analysesGroup.AddGroup("/" + analysis.GroupName);

      // The delete uses the non-short-circuit & operator, so both operands are evaluated even when
      // the first is false. Both are plain booleans here, so the result is the same as with &&.
      var isGroupPresent = IsAnalysisGroupPresent(rootGroup.Name, analysisGroup.Name, out var path);
      // Delete analysis group if present (overwrite) and requested
      if (deleteExistingAnalysisGroup & isGroupPresent)
      {
        HDF5File.DeleteLink(Hdf5FileId, path);
        isGroupPresent = false;
      }

      // A new or freshly deleted analysis is populated in full, header included. An existing one
      // only gets its Header group reopened.
      return isGroupPresent ? analysisGroup.AddGroup("/Header") : analysis.PopulateHDF5Group(ref analysisGroup);
    }

    // Check presence of analysis group in the norvolor file
    private bool IsAnalysisGroupPresent(string rootGroupName, string analysisGroupName, out string path)
    {
      var pcPath = rootGroupName + "/Data Processing";
      // analysisGroupName already starts with "/", so it is appended with no separator.
      path = pcPath + "/Analyses" + analysisGroupName;
      return HDF5Group.Exists(Hdf5FileId, rootGroupName) &&
             HDF5Group.Exists(Hdf5FileId, pcPath) &&
             HDF5Group.Exists(Hdf5FileId, pcPath + "/Analyses") &&
             HDF5Group.Exists(Hdf5FileId, path);
    }

    #endregion

    #region Data Processing Group (Pattern Matching)

    /// <summary>
    /// Check if Pattern Matching group is present in the current acquisition
    /// </summary>
    public bool IsPatternMatchingGroupPresent()
    {
      var path = "/" + CurrentAcquisitionIndex + "/Data Processing";
      if (!HDF5Group.Exists(Hdf5FileId, path))
        return false;

      return HDF5Group.Exists(Hdf5FileId, path + "/Pattern Matching");
    }

    /// <summary>
    /// Write a floating point Pattern Matching result dataset
    /// </summary>
    /// <param name="datasetName">Pattern matching dataset name</param>
    /// <param name="values">1D Float values array</param>
    public void WritePatternMatchingResult(PatternMatchingDatasetName datasetName, float[] values)
    {
      WritePatternMatchingDataset(datasetName, values);
    }

    /// <summary>
    /// Write a byte Pattern Matching result dataset
    /// </summary>
    /// <param name="datasetName">Pattern matching dataset name</param>
    /// <param name="values">1D Byte values array</param>
    public void WritePatternMatchingResult(PatternMatchingDatasetName datasetName, byte[] values)
    {
      WritePatternMatchingDataset(datasetName, values);
    }

    /// <summary>
    /// Write a 2D floating point Pattern Matching result dataset
    /// </summary>
    /// <param name="datasetName">Pattern matching dataset name</param>
    /// <param name="values">2D Float values array</param>
    public void WritePatternMatchingResult(PatternMatchingDatasetName datasetName, float[,] values)
    {
      WritePatternMatchingDataset(datasetName, values);
    }

    // Write a Pattern matching dataset based on its name and data passed as a 1 or 2D array
    private void WritePatternMatchingDataset(PatternMatchingDatasetName name, Array values)
    {
      // Get actual dataset name
      var datasetName = EnumConverter.GetDescriptionFromEnumValue(name);
      // Check validity of dataset name
      if (string.IsNullOrWhiteSpace(datasetName))
        throw new ArgumentException("Pattern Matching dataset name is null or empty", nameof(datasetName));

      // Check validity of array size
      if (values == null || values.Length == 0)
        throw new ArgumentException("Pattern Matching dataset values array is null or empty", nameof(values));

      // Check "/" is present in dataset name
      if (datasetName[0] != '/')
        datasetName = "/" + datasetName;

      // Create the Pattern Matching group
      var root = new HDF5Group("/" + CurrentAcquisitionIndex);
      var pathToDelete = root.Name + "/Data Processing/Pattern Matching/Data";
      var dataGroup = root.AddGroup("/Data Processing")
                     .AddGroup("/Pattern Matching")
                     .AddGroup("/Data");
      switch (values)
      {
        // Add the Pattern Matching dataset in the appropriate group: float
        case float[] valueFloatData:
          dataGroup.AddDataset(datasetName, valueFloatData);
          break;
        // Add the Pattern Matching dataset in the appropriate group: byte
        case byte[] valueByteData:
          dataGroup.AddDataset(datasetName, valueByteData);
          break;
        // Add the Pattern Matching dataset in the appropriate group: 2D float
        case float[,] valueFloatData2D:
          // Strain is the only 2D dataset allowed; any other name with float[,] data is rejected.
          if (name != PatternMatchingDatasetName.Strain)
            throw new H5NORVOLORException(
              $"Writing Pattern Matching dataset {datasetName} of data type {values.GetValue(0)?.GetType()} is not supported");

          dataGroup.AddDataset(datasetName, valueFloatData2D);
          break;
        default:
          throw new H5NORVOLORException(
            $"Writing Pattern Matching dataset {datasetName} of data type {values.GetValue(0)?.GetType()} is not supported");
      }

      // If "/Data Processing/Pattern Matching/Data/{values datatype}" is present in an existing file
      // in append mode, then delete it
      if ((fileOperationType == FileOperationType.ReadAndWrite) && IsPatternMatchingGroupPresent() &&
          HDF5Group.Exists(Hdf5FileId, pathToDelete) && HDF5Group.Exists(Hdf5FileId, pathToDelete + datasetName))
        HDF5File.DeleteLink(Hdf5FileId, pathToDelete + datasetName);

      // Write the Pattern Matching result dataset
      if (!root.Create(Hdf5FileId, string.Empty))
        throw new H5NORVOLORException("Pattern Matching dataset " + datasetName + " was not successfully written");
    }

    /// <summary>
    /// Read a floating point Pattern Matching result dataset
    /// </summary>
    /// <param name="datasetName">Pattern matching dataset name</param>
    /// <param name="values">1D Float values array</param>
    public bool ReadPatternMatchingResult(PatternMatchingDatasetName datasetName, out float[] values)
    {
      // Get actual dataset name
      var name = EnumConverter.GetDescriptionFromEnumValue(datasetName);
      // name is passed by ref so it comes back with a leading slash, which is the form HDF5Dataset
      // needs.
      var path = CheckPatternMatchingDatasetPresent(ref name, H5DataType.FLOAT, 1, out var rows, out _);
      if (string.IsNullOrEmpty(path) || rows < 1)
      {
        values = null;
        return false;
      }

      values = new float[rows];
      var dataset = new HDF5Dataset(name, values);
      return dataset.Read(Hdf5FileId, path);
    }

    /// <summary>
    /// Read a byte Pattern Matching result dataset
    /// </summary>
    /// <param name="datasetName">Pattern matching dataset name</param>
    /// <param name="values">1D Byte values array</param>
    public bool ReadPatternMatchingResult(PatternMatchingDatasetName datasetName, out byte[] values)
    {
      // Get actual dataset name
      var name = EnumConverter.GetDescriptionFromEnumValue(datasetName);
      var path = CheckPatternMatchingDatasetPresent(ref name, H5DataType.BYTE, 1, out var rows, out _);
      if (string.IsNullOrEmpty(path) || rows < 1)
      {
        values = null;
        return false;
      }

      values = new byte[rows];
      var dataset = new HDF5Dataset(name, values);
      return dataset.Read(Hdf5FileId, path);
    }

    /// <summary>
    /// Read a 2D floating point Pattern Matching result dataset
    /// </summary>
    /// <param name="datasetName">Pattern matching dataset name</param>
    /// <param name="values">2D Float values array</param>
    public bool ReadPatternMatchingResult(PatternMatchingDatasetName datasetName, out float[,] values)
    {
      // Get actual dataset name
      var name = EnumConverter.GetDescriptionFromEnumValue(datasetName);
      var path = CheckPatternMatchingDatasetPresent(ref name, H5DataType.FLOAT, 2, out var rows, out var columns);
      if (string.IsNullOrEmpty(path) || rows < 1 || columns < 1)
      {
        values = null;
        return false;
      }

      values = new float[rows, columns];
      var dataset = new HDF5Dataset(name, values);
      return dataset.Read(Hdf5FileId, path);
    }

    // Check the Pattern Matching dataset is present, and return the group path if so, null otherwise
    private string CheckPatternMatchingDatasetPresent(ref string datasetName, H5DataType dataType,
      int ndim, out ulong numberOfLines, out ulong numberOfColumns)
    {
      // Check validity of dataset name
      if (string.IsNullOrWhiteSpace(datasetName))
        throw new ArgumentException("Pattern Matching dataset name is null or empty", nameof(datasetName));

      // Check "/" is present in dataset name
      if (datasetName[0] != '/')
        datasetName = "/" + datasetName;

      numberOfLines = 0ul;
      numberOfColumns = 0ul;
      // Ensure dataset is present
      var path = "/" + CurrentAcquisitionIndex + "/Data Processing/Pattern Matching/Data";
      if (!IsPatternMatchingGroupPresent() || !HDF5Group.Exists(Hdf5FileId, path))
        return null;

      // Get the data type and check it against the requested one if group present
      var type = HDF5Dataset.GetDataType(Hdf5FileId, path + datasetName);
      // A dataset whose element type differs from the requested one counts as absent, whereas a
      // wrong rank throws.
      if (type == H5DataType.NONE || type != dataType)
        return null;

      // Get rank and dimensions: must be as requested
      var numberOfDimensions = HDF5Dataset.GetDataDimensions(Hdf5FileId, path + datasetName,
        out numberOfLines, out numberOfColumns);
      // Asking for 1D data when the dataset is 2D, or the other way round, is an error, not a
      // miss.
      if (numberOfDimensions != ndim)
        throw new H5NORVOLORException(
          $"Error reading Pattern Matching dataset {datasetName}: its number of dimensions is {numberOfDimensions} but should be {ndim}");

      return path;
    }

    #endregion

    #endregion

    #endregion
  }
}
