using NORVOLOR.Interop.HDF.HDF5;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
  /// <summary>
  /// An ease-of-use class that wraps around the NORVOLOR EBSD header dataset.
  /// The class has been modified to match version 1.1 of the NORVOLOR Unified Data Format Draft.
  /// </summary>
  public class EbsdHeader : Header
  {
    /// <summary>
    /// Initializes a new instance of the EbsdHeader class.
    /// </summary>
    public EbsdHeader(int xcells, int ycells, float xstep, float ystep, string projectLabel,
      float scanningRotationAngle, float[] specimenOrientationEuler) : base(xcells, ycells, xstep, ystep, projectLabel)
    {
      // This check comes first so that the length check below never dereferences null.
      if (specimenOrientationEuler == null)
      {
        throw new H5NORVOLORException("SpecimenOrientationEuler array is null");
      }

      // Exactly three angles are required. Writing and copying index elements 0 to 2 directly, so
      // a shorter array would fail later with an index error instead of here with a clear message.
      if (specimenOrientationEuler.GetLength(0) != 3)
      {
        throw new H5NORVOLORException(string.Format("SpecimenOrientationEuler array length must be 3, but it is {0}",
          specimenOrientationEuler.GetLength(0)));
      }

      ScanningRotationAngle = scanningRotationAngle;
      // The caller's array is stored by reference, not copied. Changing its elements later changes
      // this header.
      SpecimenOrientationEuler = specimenOrientationEuler;
    }

    /// <summary>
    /// Euler angles representing the rotation taking the reference frame to the sample frame.
    /// A three element vector containing the euler angles in radians representing that rotation from the reference
    /// frame to the frame of the NORVOLOR interstitial dataset this measurement is contained in.
    /// The rotation is taken to be from the reference to the sample, thus placing the sample frame above the
    /// reference frame.
    /// </summary>
    public float[] SpecimenOrientationEuler { get; }

    /// <summary>
    /// Rotation angle between the axes of the beam raster scan and the axes of the global reference frame.
    /// </summary>
    public float ScanningRotationAngle { get; }

    /// <summary>
    /// Euler angles representing the rotation taking the reference frame to the detector frame. 
    /// A three element vector containing the euler angles in radians representing that rotation from the reference
    /// frame to the detector reference frame.
    /// </summary>
    public float[] DetectorOrientationEuler { get; set; }

    /// <summary>
    /// Insertion distance of the detector in the chamber perpendicular to the sample as [mm].
    /// </summary>
    public float? DetectorInsertionDistance { get; set; }

    /// <summary>
    /// The horizontal field view of the lens in [mm]
    /// </summary>
    public float? LensFieldView { get; set; }

    /// <summary>
    /// Description of lens distortion (a dimensionless parameter); if no such correction
    /// is applied the value should be 1. 
    /// Some EBSD instruments will provide an on-the-fly lens distortion correction.
    /// The lens distortion descriptor, which is a dimensionless lens distortion correction
    /// parameter, is used to define captured EBSD patterns maximum horizontal
    /// and vertical angular projections. In order to give users full access to
    /// the actual image with out any interpolation, resizing of angular measures
    /// of the image, this parameter may be provided. If the manufacturers of the
    /// detectors allow OIM's lens distortion image calibration to affect the
    /// EBSD image in real time, then any affect of the overall distortion may
    /// be adjusted. The lens distortion parameter may then be used to recover the
    /// actual distorted horizontal pattern width. The recovered, corrected horizontal
    /// width then must be sent to the OIM software for local processing to insure
    /// band detection and Hough processing are performed with higher accuracy
    /// and accounts for the geometric changes that have occurred.
    /// Typically this field is incorporated using only an arbitrary float
    /// value between zero and one. However, the field in theory, or in practice,
    /// may be defined as any camera parameter that gives rise to non-rectangular
    /// aberrations (squareness) in the raw image. Since high resolution ebsd
    /// patterns are not typically distorted, this field is rarely used. If the
    /// vender's calibration tool and OSC systems permit, they may place this
    /// value in the field of the EBSD pattern image useful to OIM
    /// </summary>
    public float? LensDistortion { get; set; }

    /// <summary>
    /// Mode of camera binning
    /// </summary>
    public string CameraMode { get; set; }

    /// <summary>
    /// Camera exposure time for the last collected EBSD pattern.
    /// </summary>
    public float? CameraExposureTime { get; set; }

    /// <summary>
    /// Camera analog (applied in the ADC circuit) gain.
    /// </summary>
    public float? CameraGain { get; set; }

    /// <summary>
    /// Number of frame averages performed for each recorded pattern. If greater
    /// than 1, frames are averaged within the camera. This has the effect of
    /// increasing the dynamic range of the collected patterns.
    /// </summary>
    public int? NumberFramesAveraged { get; set; }

    /// <summary>
    /// Size of the EBSD pattern image along the horizontal axis [px]
    /// </summary>
    public int? PatternWidth { get; set; }

    /// <summary>
    /// Size of the EBSD pattern image along the vertical axis [px]
    /// </summary>
    public int? PatternHeight { get; set; }

    /// <summary>
    /// Size of the EBSD pattern along the horizontal axis as acquired by the EBSD detector. 
    /// The acquired pattern area is as used for the indexing procedure. 
    /// The pattern area between the AcquiredPatternWidth and PatternWidth is
    /// mainly for visualisation of the EBSD pattern and therefore strongly
    /// depends on the image resolution of the OSC system.
    /// </summary>
    public int? AcquiredPatternWidth { get; set; }

    /// <summary>
    /// Size of the EBSD pattern along the vertical axis as acquired by the EBSD detector. 
    /// The acquired pattern area is as used for the indexing procedure.
    /// The pattern area between the AcquiredPatternHeight and PatternHeight
    /// is mainly for visualisation of the EBSD pattern and therefore strongly
    /// depends on the image resolution of the OSC system.
    /// </summary>
    public int? AcquiredPatternHeight { get; set; }

    /// <summary>
    /// Image size of the simulated (virtual) forescatter detector image along
    /// the horizontal axis [px]
    /// </summary>
    public int? VfsdImageWidth { get; set; }

    /// <summary>
    /// Image size of the simulated (virtual) forescatter detector image along
    /// the vertical axis [px]
    /// </summary>
    public int? VfsdImageHeight { get; set; }

    /// <summary>
    /// Whether static background correction was enabled
    /// </summary>
    public bool? StaticBackgroundCorrection { get; set; }

    /// <summary>
    /// Whether automatic background correction was enabled
    /// </summary>
    public bool? AutoBackgroundCorrection { get; set; }

    /// <summary>
    /// Accumulator resolution used in automatic band detection
    /// </summary>
    public int? HoughResolution { get; set; }

    /// <summary>
    /// Description of the applied band detection mode
    /// </summary>
    public string BandDetectionMode { get; set; }

    /// <summary>
    /// Number of detected bands used for indexing the current EBSD pattern measurement
    /// </summary>
    public int? NumberBandsDetected { get; set; }

    /// <summary>
    /// Description of the applied indexing mode.
    /// Software specific value indicating the indexing mode that was utilized
    /// to identify the crystal orientation. The indexing modes is both vender
    /// and application specific.
    /// </summary>
    public string IndexingMode { get; set; }

    /// <summary>
    /// Rate indicating the percentage of EBSD measurements that are indexed
    /// </summary>
    public float? HitRate { get; set; }

    /// <summary>
    /// Acquisition time for the EBSD pattern scan in (s),
    /// </summary>
    public float? AcquisitionTime { get; set; }

    /// <summary>
    /// Acquisition speed of EBSD measurements [hz]
    /// </summary>
    public float? AcquisitionSpeed { get; set; }

    /// <summary>
    /// Center of the band detection circle in EBSP along the x-axis [px]
    /// </summary>
    public float? BandDetectionCircleX { get; private set; }

    /// <summary>
    /// Center of the band detection circle in EBSP along the y-axis [px]
    /// </summary>
    public float? BandDetectionCircleY { get; private set; }

    /// <summary>
    /// Radius of the band detection circle scaled to 124 px [px]
    /// </summary>
    public float? BandDetectionCircleRadius { get; private set; }

    /// <summary>
    /// Working distance correction applied in dynamical refinement of the EBSD measurement [mm]
    /// </summary>
    public float? SolReftDeltaWorkDist { get; set; }

    /// <summary>
    /// Insertion distance correction applied in dynamical refinement of the EBSD measurement [mm]
    /// </summary>
    public float? SolReftDeltaInsertDist { get; set; }

    /// <summary>
    /// Whether magnetic field correction was enabled in dynamical refinement of the EBSD measurement [mm]
    /// </summary>
    public bool? MagneticFieldCorrection { get; set; }

    /// <summary>
    /// Whether shadow masking correction in dynamical refinement of the EBSD measurement [mm]
    /// </summary>
    public bool? ShadowMaskingCorrection { get; set; }

    /// <summary>
    /// Whether TruPhase correction in dynamical refinement of the EBSD measurement [mm]
    /// </summary>
    public bool? UseTruPhase { get; set; }

    /// <summary>
    /// Description of the storage condition for the measured EBSD pattern.
    /// The EBSD pattern storage condition is a vendor application specific definition.
    /// The EBSD pattern condition describes the specific condition under which
    /// the diffraction patterns used for indexing will be stored. EBSD patterns
    /// that are stored before the initial background correction are referred to
    /// have storage class, PR, raw or unprocessed patterns If no background correction
    /// is performed image correction will still be applied. In the case where
    /// static environmental noise background correction is performed prior to
    /// storing the measured EBSD pattern, then the storage class will identify
    /// the EBSD pattern as having a background intensity profile applied, or
    /// having been processed in a noisy environment (SP). Typically, one of the
    /// more complex patterns are storage classes are the result of auto-background
    /// correction. If auto background subtraction is performed, with or without
    /// an external background profile (both since not both can be applied),
    /// then the auto background subtracted pattern will be stored. This storage
    /// is typically referred to as xAB. With one additional variation. if and
    /// additional contrast enhancement is applied to the xAB pattern it may be
    /// referred to as xABCE.
    /// </summary>
    public string PatternsStorageCondition { get; set; }

    /// <summary>
    /// OEM assigned, unique, vendor / dataformat specific detectors serial number
    /// </summary>
    public string DetectorSerialNumber { get; set; }

    /// <summary>
    /// Sets the band detection circle area
    /// </summary>
    public void SetBandDetectionArea(float x, float y, float radius)
    {
      // All three values are set together, because the setters are private and this is the only
      // public way to change them. After this call none of the three is null.
      BandDetectionCircleX = x;
      BandDetectionCircleY = y;
      BandDetectionCircleRadius = radius;
    }

    internal static EbsdHeader Read(long hdf5FileId, string parentGroupName)
    {
      // This reads the grid size, step sizes and project label shared by all headers. How it
      // reacts to a missing dataset is decided in Header.Read.
      Header.Read(hdf5FileId, parentGroupName, out int xcells, out int ycells, out float xstep, out float ystep,
        out string projectLabel);

      // The scanning rotation angle and the specimen Euler angles are mandatory. A file missing
      // either one is rejected outright, while the fields read in ReadOptionalDatasets are skipped
      // silently.
      if (!ReadScanningRotationAngleFromHeader(hdf5FileId, parentGroupName, out float scanningRotationAngle))
      {
        throw new H5NORVOLORException(string.Format("Failed to read dataset {0}", "/Scanning Rotation Angle"));
      }

      if (!ReadSpecimenOrientationEulerFromHeader(hdf5FileId, parentGroupName, out float[] specimenOrientationEuler))
      {
        throw new H5NORVOLORException(string.Format("Failed to read dataset {0}", "/Specimen Orientation Euler"));
      }

      // The header is constructed only after both required values are known, because the
      // constructor validates them and the related properties have no setters.
      var header = new EbsdHeader(xcells, ycells, xstep, ystep, projectLabel, scanningRotationAngle,
        specimenOrientationEuler);

      // Optional fields are filled after construction. Each one that is absent or unreadable stays
      // null.
      header.ReadOptionalDatasets(hdf5FileId, parentGroupName);
      return header;
    }

    /// <summary>
    /// Returns false, with the out value set to 0, when the dataset cannot be read. The caller
    /// decides whether that is fatal.
    /// </summary>
    internal static bool ReadScanningRotationAngleFromHeader(long hdf5FileId, string parentGroupName,
      out float scanningRotationAngle)
    {
      // A one-element buffer, because the dataset holds a single scalar.
      var angle = new float[1];
      HDF5Dataset dataset =
        new HDF5Dataset("/Scanning Rotation Angle", angle);
      if (!dataset.Read(hdf5FileId, parentGroupName))
      {
        scanningRotationAngle = default(float);
        return false;
      }

      scanningRotationAngle = angle[0];
      return true;
    }

    /// <summary>
    /// Returns false with a null vector when the dataset cannot be read. On success the vector
    /// always has exactly three elements.
    /// </summary>
    internal static bool ReadSpecimenOrientationEulerFromHeader(long hdf5FileId, string parentGroupName,
      out float[] specimenOrientationEuler)
    {
      // The buffer is shaped [1, 3] to match the dataset's layout on disk (one row of three
      // angles). A flat float[3] buffer would not describe that shape.
      var euler = new float[1, 3];
      HDF5Dataset dataset =
        new HDF5Dataset("/Specimen Orientation Euler", euler);
      if (!dataset.Read(hdf5FileId, parentGroupName))
      {
        specimenOrientationEuler = null;
        return false;
      }

      // The file stores the angles as a 1x3 row, so they are flattened into the three-element
      // vector that the constructor requires. Element order is kept: column 0 becomes index 0, and
      // so on.
      specimenOrientationEuler = new[] { euler[0, 0], euler[0, 1], euler[0, 2] };
      return true;
    }

    /// <summary>
    /// Reads every optional dataset independently. A failed read leaves only that property
    /// untouched and never stops the remaining reads, so a partial file still yields every field it
    /// does contain.
    /// </summary>
    private void ReadOptionalDatasets(long hdf5FileId, string parentGroupName)
    {
      // The base class's optional fields are read first. The fields here do not depend on them.
      base.ReadOptionalDatasets(hdf5FileId, parentGroupName);

      {
        // Each block has its own scope, so the buffer and dataset names can be reused without
        // clashing.
        var distance = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Detector Insertion Distance", distance);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          DetectorInsertionDistance = distance[0];
        }
      }
      {
        // The detector angles use the same 1x3 row layout as the specimen angles and are flattened
        // the same way.
        var euler = new float[1, 3];
        HDF5Dataset dataset = new HDF5Dataset("/Detector Orientation Euler", euler);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          DetectorOrientationEuler = new[] { euler[0, 0], euler[0, 1], euler[0, 2] };
        }
      }
      {
        var distortion = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Lens Distortion", distortion);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          LensDistortion = distortion[0];
        }
      }
      {
        var fieldView = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Lens Field View", fieldView);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          LensFieldView = fieldView[0];
        }
      }
      {
        var mode = new string[1];
        HDF5Dataset dataset = new HDF5Dataset("/Camera Mode", mode);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          CameraMode = mode[0];
        }
        // Sometimes this property was recorded under a different name in older files
        else
        {
          // This is the fallback name for the same value. It is tried only when "/Camera Mode"
          // cannot be read, and it reuses the same buffer. If both reads fail, CameraMode keeps
          // whatever value it had, which is null for a freshly constructed header.
          HDF5Dataset dataset2 = new HDF5Dataset("/Camera Binning Mode", mode);
          if (dataset2.Read(hdf5FileId, parentGroupName))
          {
            CameraMode = mode[0];
          }
        }
      }
      {
        var exposureTime = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Camera Exposure Time", exposureTime);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          CameraExposureTime = exposureTime[0];
        }
      }
      {
        var gain = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Camera Gain", gain);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          CameraGain = gain[0];
        }
      }
      {
        var averages = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Number Frames Averaged", averages);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          NumberFramesAveraged = averages[0];
        }
      }
      {
        var width = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Pattern Width", width);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          PatternWidth = width[0];
        }
      }
      {
        var height = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Pattern Height", height);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          PatternHeight = height[0];
        }
      }
      {
        var width = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Acquired Pattern Width", width);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          AcquiredPatternWidth = width[0];
        }
      }
      {
        var height = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Acquired Pattern Height", height);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          AcquiredPatternHeight = height[0];
        }
      }
      {
        var width = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Virtual Forescatter Detector Image Width", width);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          VfsdImageWidth = width[0];
        }
      }
      {
        var height = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Virtual Forescatter Detector Image Height", height);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          VfsdImageHeight = height[0];
        }
      }
      {
        var corr = new bool[1];
        HDF5Dataset dataset = new HDF5Dataset("/Static Background Correction", corr);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          StaticBackgroundCorrection = corr[0];
        }
      }
      {
        var corr = new bool[1];
        HDF5Dataset dataset = new HDF5Dataset("/Auto Background Correction", corr);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          AutoBackgroundCorrection = corr[0];
        }
      }
      {
        var resolution = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Hough Resolution", resolution);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          HoughResolution = resolution[0];
        }
      }
      {
        var mode = new string[1];
        HDF5Dataset dataset = new HDF5Dataset("/Band Detection Mode", mode);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          BandDetectionMode = mode[0];
        }
      }
      {
        var bands = new int[1];
        HDF5Dataset dataset = new HDF5Dataset("/Number Bands Detected", bands);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          NumberBandsDetected = bands[0];
        }
      }
      {
        var mode = new string[1];
        HDF5Dataset dataset = new HDF5Dataset("/Indexing Mode", mode);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          IndexingMode = mode[0];
        }
      }
      {
        var rate = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Hit Rate", rate);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          HitRate = rate[0];
        }
      }
      {
        var time = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Acquisition Time", time);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          AcquisitionTime = time[0];
        }
      }
      {
        var speed = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Acquisition Speed", speed);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          AcquisitionSpeed = speed[0];
        }
      }
      {
        // The band detection circle centre and radius are read separately. A file may supply only
        // some of them, which leaves the others null.
        var x = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Band Detection Circle Center X", x);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          BandDetectionCircleX = x[0];
        }
      }
      {
        var y = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Band Detection Circle Center Y", y);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          BandDetectionCircleY = y[0];
        }
      }
      {
        var radius = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Band Detection Circle Radius", radius);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          BandDetectionCircleRadius = radius[0];
        }
      }
      {
        var distance = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Solution Refinement Delta Working Distance", distance);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          SolReftDeltaWorkDist = distance[0];
        }
      }
      {
        var distance = new float[1];
        HDF5Dataset dataset = new HDF5Dataset("/Solution Refinement Delta Insertion Distance", distance);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          SolReftDeltaInsertDist = distance[0];
        }
      }
      {
        var corr = new bool[1];
        HDF5Dataset dataset = new HDF5Dataset("/Magnetic Field Correction", corr);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          MagneticFieldCorrection = corr[0];
        }
      }
      {
        var corr = new bool[1];
        HDF5Dataset dataset = new HDF5Dataset("/Shadow Masking Correction", corr);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          ShadowMaskingCorrection = corr[0];
        }
      }
      {
        var corr = new bool[1];
        HDF5Dataset dataset = new HDF5Dataset("/Use TruPhase", corr);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          UseTruPhase = corr[0];
        }
      }
      {
        var condition = new string[1];
        HDF5Dataset dataset = new HDF5Dataset("/Patterns Storage Condition", condition);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          PatternsStorageCondition = condition[0];
        }
      }
      {
        var number = new string[1];
        HDF5Dataset dataset = new HDF5Dataset("/Detector Serial Number", number);
        if (dataset.Read(hdf5FileId, parentGroupName))
        {
          DetectorSerialNumber = number[0];
        }
      }
    }

    /// <summary>
    /// Writes the required datasets unconditionally, then each optional dataset only when its value
    /// is set. A null property therefore produces no dataset at all, rather than a placeholder, and
    /// reading the file back restores it as null.
    /// </summary>
    internal void PopulateHDF5Group(ref HDF5Group ebsdHeaderGroup)
    {
      // The base class's datasets are added to the same group before the EBSD-specific ones.
      base.PopulateHDF5Group(ref ebsdHeaderGroup);

      // Required properties

      ebsdHeaderGroup.AddDataset("/Specimen Orientation Euler",
          new float[,] { { SpecimenOrientationEuler[0], SpecimenOrientationEuler[1], SpecimenOrientationEuler[2] } })
        .AddAttribute("Unit", "rad");
      // Both required angles are written in radians. The Euler vector is wrapped as a 1x3 row so
      // that the reader's [1, 3] buffer matches it.
      ebsdHeaderGroup.AddDataset("/Scanning Rotation Angle", new[] { ScanningRotationAngle })
        .AddAttribute("Unit", "rad");

      // Optional properties

      if (DetectorOrientationEuler != null && DetectorOrientationEuler.GetLength(0) == 3)
      {
        // This is written only when the vector has exactly three elements. A null or wrongly sized
        // detector vector is left out rather than causing an exception.
        ebsdHeaderGroup.AddDataset("/Detector Orientation Euler",
            new float[,]
            {
              { DetectorOrientationEuler[0], DetectorOrientationEuler[1], DetectorOrientationEuler[2] }
            })
          .AddAttribute("Unit", "rad");
      }

      // Nullable values are written only when HasValue is true, so zero is written as a real
      // value, distinct from "not set".
      if (DetectorInsertionDistance.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Detector Insertion Distance", new[] { DetectorInsertionDistance.Value })
          .AddAttribute("Unit", "mm");
      }

      if (LensDistortion.HasValue)
      {
        // Lens distortion is dimensionless, so no Unit attribute is attached.
        ebsdHeaderGroup.AddDataset("/Lens Distortion", new[] { LensDistortion.Value });
      }

      if (LensFieldView.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Lens Field View", new[] { LensFieldView.Value })
          .AddAttribute("Unit", "mm");
      }

      // Strings are tested for null only. An empty string is still written as a dataset.
      if (CameraMode != null)
      {
        // This is always written under "/Camera Mode", even when the value was read from the older
        // "/Camera Binning Mode" name, so a read and write round trip moves it to the current
        // name.
        ebsdHeaderGroup.AddDataset("/Camera Mode", new[] { CameraMode });
      }

      if (CameraExposureTime.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Camera Exposure Time", new[] { CameraExposureTime.Value })
          .AddAttribute("Unit", "ms");
      }

      if (CameraGain.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Camera Gain", new[] { CameraGain.Value });
      }

      if (NumberFramesAveraged.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Number Frames Averaged", new[] { NumberFramesAveraged.Value });
      }

      if (PatternWidth.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Pattern Width", new[] { PatternWidth.Value })
          .AddAttribute("Unit", "px");
      }

      if (PatternHeight.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Pattern Height", new[] { PatternHeight.Value })
          .AddAttribute("Unit", "px");
      }

      if (AcquiredPatternWidth.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Acquired Pattern Width", new[] { AcquiredPatternWidth.Value })
          .AddAttribute("Unit", "px");
      }

      if (AcquiredPatternHeight.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Acquired Pattern Height", new[] { AcquiredPatternHeight.Value })
          .AddAttribute("Unit", "px");
      }

      if (VfsdImageWidth.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Virtual Forescatter Detector Image Width", new[] { VfsdImageWidth.Value })
          .AddAttribute("Unit", "px");
      }

      if (VfsdImageHeight.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Virtual Forescatter Detector Image Height", new[] { VfsdImageHeight.Value })
          .AddAttribute("Unit", "px");
      }

      if (StaticBackgroundCorrection.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Static Background Correction", new[] { StaticBackgroundCorrection.Value });
      }

      if (AutoBackgroundCorrection.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Auto Background Correction", new[] { AutoBackgroundCorrection.Value });
      }

      if (HoughResolution.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Hough Resolution", new[] { HoughResolution.Value });
      }

      if (BandDetectionMode != null)
      {
        ebsdHeaderGroup.AddDataset("/Band Detection Mode", new[] { BandDetectionMode });
      }

      if (NumberBandsDetected.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Number Bands Detected", new[] { NumberBandsDetected.Value });
      }

      if (IndexingMode != null)
      {
        ebsdHeaderGroup.AddDataset("/Indexing Mode", new[] { IndexingMode });
      }

      if (HitRate.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Hit Rate", new[] { HitRate.Value });
      }

      if (AcquisitionTime.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Acquisition Time", new[] { AcquisitionTime.Value })
          .AddAttribute("Unit", "s");
      }

      if (AcquisitionSpeed.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Acquisition Speed", new[] { AcquisitionSpeed.Value })
          .AddAttribute("Unit", "Hz");
      }

      // The circle values are written independently. Only the parts that are set appear in the
      // file.
      if (BandDetectionCircleX.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Band Detection Circle Center X", new[] { BandDetectionCircleX.Value });
      }

      if (BandDetectionCircleY.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Band Detection Circle Center Y", new[] { BandDetectionCircleY.Value });
      }

      if (BandDetectionCircleRadius.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Band Detection Circle Radius", new[] { BandDetectionCircleRadius.Value });
      }

      if (SolReftDeltaWorkDist.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Solution Refinement Delta Working Distance", new[] { SolReftDeltaWorkDist.Value })
          .AddAttribute("Unit", "mm");
      }

      if (SolReftDeltaInsertDist.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Solution Refinement Delta Insertion Distance", new[] { SolReftDeltaInsertDist.Value })
          .AddAttribute("Unit", "mm");
      }

      if (MagneticFieldCorrection.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Magnetic Field Correction", new[] { MagneticFieldCorrection.Value });
      }

      if (ShadowMaskingCorrection.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Shadow Masking Correction", new[] { ShadowMaskingCorrection.Value });
      }

      if (UseTruPhase.HasValue)
      {
        ebsdHeaderGroup.AddDataset("/Use TruPhase", new[] { UseTruPhase.Value });
      }

      if (PatternsStorageCondition != null)
      {
        ebsdHeaderGroup.AddDataset("/Patterns Storage Condition", new[] { PatternsStorageCondition });
      }

      if (DetectorSerialNumber != null)
      {
        ebsdHeaderGroup.AddDataset("/Detector Serial Number", new[] { DetectorSerialNumber });
      }
    }

    /// <summary>
    /// Creates a new EbsdHeader by copying everything from the old header to a new header except
    /// from the number of cells and their step size, which the user is allowed to modify.
    /// </summary>
    /// <returns>A copy of this</returns>
    internal EbsdHeader Copy(int newXCells, int newYCells, float newXStep, float newYStep)
    {
      // Only the grid dimensions and step sizes change. The project label and the required angles
      // are taken from this header, and passing them through the constructor validates them again.
      var newHeader =
        new EbsdHeader(newXCells, newYCells, newXStep, newYStep, ProjectLabel, ScanningRotationAngle,
          SpecimenOrientationEuler);
      // The base-class fields are copied first. The EBSD-specific fields follow below.
      Copy(newHeader);

      // Arrays are reference types, so the new header shares this Euler array with the old one.
      // Changing an element in either header changes both. The same applies to
      // SpecimenOrientationEuler, which is passed to the constructor above.
      newHeader.DetectorOrientationEuler = DetectorOrientationEuler;
      newHeader.DetectorInsertionDistance = DetectorInsertionDistance;
      newHeader.LensDistortion = LensDistortion;
      newHeader.LensFieldView = LensFieldView;
      newHeader.CameraMode = CameraMode;
      newHeader.CameraExposureTime = CameraExposureTime;
      newHeader.CameraGain = CameraGain;
      newHeader.NumberFramesAveraged = NumberFramesAveraged;
      newHeader.PatternWidth = PatternWidth;
      newHeader.PatternHeight = PatternHeight;
      newHeader.AcquiredPatternWidth = AcquiredPatternWidth;
      newHeader.AcquiredPatternHeight = AcquiredPatternHeight;
      newHeader.VfsdImageWidth = VfsdImageWidth;
      newHeader.VfsdImageHeight = VfsdImageHeight;
      newHeader.StaticBackgroundCorrection = StaticBackgroundCorrection;
      newHeader.AutoBackgroundCorrection = AutoBackgroundCorrection;
      newHeader.HoughResolution = HoughResolution;
      newHeader.BandDetectionMode = BandDetectionMode;
      newHeader.NumberBandsDetected = NumberBandsDetected;
      newHeader.IndexingMode = IndexingMode;
      newHeader.HitRate = HitRate;
      newHeader.AcquisitionTime = AcquisitionTime;
      newHeader.AcquisitionSpeed = AcquisitionSpeed;
      // These properties have private setters, which is accessible here because newHeader is of
      // the same class. Copying the three directly also keeps any that are partly unset, where
      // SetBandDetectionArea would require all three.
      newHeader.BandDetectionCircleX = BandDetectionCircleX;
      newHeader.BandDetectionCircleY = BandDetectionCircleY;
      newHeader.BandDetectionCircleRadius = BandDetectionCircleRadius;
      newHeader.SolReftDeltaWorkDist = SolReftDeltaWorkDist;
      newHeader.SolReftDeltaInsertDist = SolReftDeltaInsertDist;
      newHeader.MagneticFieldCorrection = MagneticFieldCorrection;
      newHeader.ShadowMaskingCorrection = ShadowMaskingCorrection;
      newHeader.UseTruPhase = UseTruPhase;
      newHeader.PatternsStorageCondition = PatternsStorageCondition;
      newHeader.DetectorSerialNumber = DetectorSerialNumber;

      // Nullable and string values are copied as they are, so unset fields stay unset in the copy.
      return newHeader;
    }
  }
}
