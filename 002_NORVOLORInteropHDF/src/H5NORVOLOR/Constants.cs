/*
 * Holds the string names that StagePosition and similar code use to find HDF5 groups, datasets and
 * attributes, plus the unit strings written as attribute values. Group and dataset names start
 * with a slash, so a caller builds a path by appending one to a parent. For example, StagePosition
 * joins parentGroupName and StagePositionGroupName, so a parent of "/EBSD" gives "/EBSD/Stage
 * Position". Attribute names have no slash because they attach to an object that is already open.
 */
namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	/// <summary>
	/// The #region blocks only group these constants for the reader. Every const shares this single
	/// class scope, so each identifier must be unique even where two string values are the same.
	/// </summary>
	internal static class Constants
	{
		#region Group / Dataset / Attribute Names

		/// <summary>
		/// These are the top-level group, dataset and attribute names. They must match the stored
		/// HDF5 names exactly, including spaces and case. If StagePositionGroupName were changed,
		/// StagePosition.Read would find no group in an existing file and would return null. The
		/// attribute identifiers can differ from their stored text: LayerNamesAttributeName is
		/// "Layers" and LayerWeightsAttributeName is "Weights".
		/// </summary>
		internal const string
			IndexDatasetName = "/Index",
			ManufacturerDatasetName = "/Manufacturer",
			SoftwareVersionDatasetName = "/Software Version",
			FormatVersionDatasetName = "/Format Version",

			ProprietaryGroupName = "/Proprietary",
			SettingsDatasetName = "/Settings",
			ThumbnailDatasetName = "/Thumbnail",
			SpecimenSymmetryDatasetName = "/Specimen Symmetry",

			EBSDGroupName = "/EBSD",
			EDSGroupName = "/EDS",
			ElectronImageGroupName = "/Electron Image",
			AztecIceGroupName = "/AZtecICE",
			DataProcessingGroupName = "/Data Processing",
			AnalysesGroupName = "/Analyses",
			PatternMatchingGroupName = "/Pattern Matching",
			DataGroupName = "/Data",
			HeaderGroupName = "/Header",
			PhasesGroupName = "/Phases",
			StagePositionGroupName = "/Stage Position",
			SpecialBoundariesGroupName = "/Special Boundaries",
			LayeredImageGroupName = "/Layered Image",
			FeatureGroupName = "/Feature",
			AnalysisUniqueIdentifierDatasetName = "/Analysis Unique Identifier",

			TypeAttributeName = "Type",
			UnitAttributeName = "Unit",
			SymbolAttributeName = "Symbol",
			NameAttributeName = "Name",
			AtomicNumberAttributeName = "Atomic Number",
			XRayLineAttributeName = "X-ray Line",
			LowerColorAttributeName = "Lower Color",
			LowerValueAttributeName = "Lower Value",
			UpperColorAttributeName = "Upper Color",
			UpperValueAttributeName = "Upper Value",
			GammaAttributeName = "Gamma",
			LayerNamesAttributeName = "Layers",
			LayerWeightsAttributeName = "Weights";

		#endregion

		#region Units

		/// <summary>
		/// These strings are the values of the Unit attribute. StagePosition tags X, Y and Z with
		/// Millimetre and tags Tilt and Rotation with Radian. They are plain ASCII spellings, such
		/// as "um" for Micron, so any comparison must use this exact text.
		/// </summary>
		internal const string
			Micron = "um",
			MicronSquare = "um2",
			Pixel = "px",
			Radian = "rad",
			Millimetre = "mm",
			Millisecond = "ms",
			Second = "s",
			Hertz = "Hz",
			Electronvolt = "eV",
			Kiloelectronvolt = "keV",
			CountsPerSecond = "cps",
			WeightPercentage = "wt%",
			Microsecond = "us",
			Kilovolt = "kV",
			Angstrom = "angstrom",
			Count = "count";
		#endregion

		#region DataSet Names

		#region EBSD

		#region Header
		/// <summary>
		/// These are the EBSD header dataset names, and each is one slash-prefixed segment placed
		/// under a header group. ProjectLabelpDatasetName stores "/Project Label".
		/// </summary>
		internal const string
			AnalysisTypeDatasetName = "/Analysis Type",
			XCellsDatasetName = "/X Cells",
			YCellsDatasetName = "/Y Cells",
			XStepDatasetName = "/X Step",
			YStepDatasetName = "/Y Step",
			ScanningRotationAngleDatasetName = "/Scanning Rotation Angle",
			SpecimenOrientationEulerDatasetName = "/Specimen Orientation Euler",
			ChannelWidthDatasetName = "/Channel Width",
			StartChannelDatasetName = "/Start Channel",
			NumberFramesAveragedDatasetName = "/Number Frames Averaged",
			DwellTimeDatasetName = "/Dwell Time",
			ProjectLabelpDatasetName = "/Project Label",
			AnalysisLabelDatasetName = "/Analysis Label";
		#endregion

		#region Data

		/// <summary>
		/// These are the EBSD per-point data dataset names. XDatasetName, YDatasetName,
		/// ZDatasetName, TiltDatasetName and RotationDatasetName are also used inside the Stage
		/// Position group, so changing one of these values changes the path in both places.
		/// </summary>
		internal const string
			PhaseDatasetName = "/Phase",
			EulerDatasetName = "/Euler",
			BandContrastDatasetName = "/Band Contrast",
			BandSlopeDatasetName = "/Band Slope",
			BandsDatasetName = "/Bands",
			ErrorDatasetName = "/Error",
			MadDatasetName = "/Mean Angular Deviation",
			PatternQualityDatasetName = "/Pattern Quality",
			DetectorDistanceDatasetName = "/Detector Distance",
			XDatasetName = "/X",
			YDatasetName = "/Y",
			ZDatasetName = "/Z",
			TiltDatasetName = "/Tilt",
			RotationDatasetName = "/Rotation",
			BeamPositionXDatasetName = "/Beam Position X",
			BeamPositionYDatasetName = "/Beam Position Y",
			PatternCenterXDatasetName = "/Pattern Center X",
			PatternCenterYDatasetName = "/Pattern Center Y";
		#endregion

		#endregion

		#region EDS

		#region Header

		/// <summary>
		/// These are the EDS header dataset names for the two acquisition times.
		/// </summary>
		internal const string
			LiveTimeDatasetName = "/Live Time",
			RealTimeDatasetName = "/Real Time";
		#endregion

		#region Data

		/// <summary>
		/// This is the EDS spectrum dataset name, kept in its own Data region.
		/// </summary>
		internal const string
			SpectrumDatasetName = "/Spectrum";
		#endregion

		#endregion

		#region Electron Image

		#region Header
		/// <summary>
		/// These header dataset names sit under the Electron Image region. CameraModeDatasetName
		/// ("/Camera Mode") and CameraModeOldDatasetName ("/Camera Binning Mode") are separate
		/// constants with different stored text, so code can address either path.
		/// </summary>
		internal const string
			DetectorInsertionDistanceDatasetName = "/Detector Insertion Distance",
			DetectorOrientationEulerDatasetName = "/Detector Orientation Euler",
			LensDistortionDatasetName = "/Lens Distortion",
			LensFieldViewDatasetName = "/Lens Field View",
			CameraModeDatasetName = "/Camera Mode",
			CameraModeOldDatasetName = "/Camera Binning Mode",
			CameraExposureTimeDatasetName = "/Camera Exposure Time",
			CameraGainDatasetName = "/Camera Gain",
			PatternWidthDatasetName = "/Pattern Width",
			PatternHeightDatasetName = "/Pattern Height",
			AcquiredPatternWidthDatasetName = "/Acquired Pattern Width",
			AcquiredPatternHeightDatasetName = "/Acquired Pattern Height",
			VfsdImageWidthDatasetName = "/Virtual Forescatter Detector Image Width",
			VfsdImageHeightDatasetName = "/Virtual Forescatter Detector Image Height",
			BDACircleCenterXDatasetName = "/Band Detection Circle Center X",
			BDACircleCenterYDatasetName = "/Band Detection Circle Center Y",
			BDACircleCenterRadiusDatasetName = "/Band Detection Circle Radius",
			StaticBackgroundCorrectionDatasetName = "/Static Background Correction",
			AutoBackgroundCorrectionDatasetName = "/Auto Background Correction";
		#endregion

		#region Settings
		/// <summary>
		/// These are the dataset names in the settings region. Like the rest, each is a path
		/// segment with a leading slash.
		/// </summary>
		internal const string
			HoughResolutionDatasetName = "/Hough Resolution",
			BandDetectionModeDatasetName = "/Band Detection Mode",
			NumberBandsDetectedDatasetName = "/Number Bands Detected",
			IndexingModeDatasetName = "/Indexing Mode",
			HitRateDatasetName = "/Hit Rate",
			AcquisitionTimeDatasetName = "/Acquisition Time",
			AcquisitionSpeedDatasetName = "/Acquisition Speed",
			ProcessTimeDatasetName = "/Process Time",
			NumberFramesDatasetName = "/Number Frames";
		#endregion

		#endregion

		#region AztecICE

		#region Header

		/// <summary>
		/// These are the AZtecICE header dataset names. Identifiers that start with SolReft are
		/// shortened, but their stored text is spelled out in full;
		/// SolReftDeltaWorkDistDatasetName, for example, is "/Solution Refinement Delta Working
		/// Distance".
		/// </summary>
		internal const string
			EnergyRangeDatasetName = "/Energy Range",
			NumberChannelsDatasetName = "/Number Channels",
			DetectorElevationDatasetName = "/Detector Elevation",
			DetectorAzimuthDatasetName = "/Detector Azimuth",
			DetectorSerialNumberDatasetName = "/Detector Serial Number",
			DetectorTypeIdDatasetName = "/Detector Type Id",
			ProcessorTypeDatasetName = "/Processor Type",
			WindowTypeDatasetName = "/Window Type",
			StrobeFWHMDatasetName = "/Strobe FWHM",
			StrobeAreaDatasetName = "/Strobe Area",
			BinningDatasetName = "/Binning",
			SolReftDeltaWorkDistDatasetName = "/Solution Refinement Delta Working Distance",
			SolReftDeltaInsertDistDatasetName = "/Solution Refinement Delta Insertion Distance";
		#endregion

		#region Settings
		/// <summary>
		/// These are the AZtecICE settings dataset names, each a segment with a leading slash.
		/// </summary>
		internal const string
			MagneticFieldCorrectionDatasetName = "/Magnetic Field Correction",
			ShadowMaskingCorrectionDatasetName = "/Shadow Masking Correction",
			UseTruPhaseDatasetName = "/Use TruPhase",
			PatternsStorageConditionDatasetName = "/Patterns Storage Condition",
			DriftCorrectionDatasetName = "/Drift Correction";
		#endregion

		#endregion

		#region Proprietary

		#region AZtecHKL

		#region Header
		/// <summary>
		/// These are the AZtecHKL header dataset names under the Proprietary region. Region nesting
		/// does not change the strings, so the caller must place each one under the matching group
		/// path.
		/// </summary>
		internal const string
			AcquisitionDateDatasetName = "/Acquisition Date",
			ProjectNotesDatasetName = "/Project Notes",
			ProjectFileDatasetName = "/Project File",
			SpecimenLabelDatasetName = "/Specimen Label",
			SpecimenNotesDatasetName = "/Specimen Notes",
			SiteLabelDatasetName = "/Site Label",
			SiteNotesDatasetName = "/Site Notes",
			MagnificationDatasetName = "/Magnification",
			BeamVoltageDatasetName = "/Beam Voltage",
			WorkingDistanceDatasetName = "/Working Distance",
			TiltAngleDatasetName = "/Tilt Angle",
			TiltAxisDatasetName = "/Tilt Axis";
		#endregion

		#region Phases

		/// <summary>
		/// These are the phase description dataset names. EdsRefSpectrumDatasetName ("/Reference
		/// Spectrum") differs from ReferenceDatasetName ("/Reference") and from SpectrumDatasetName
		/// ("/Spectrum"), so the three never name the same dataset within one group.
		/// </summary>
		internal const string
			PhaseNameDatasetName = "/Phase Name",
			ReferenceDatasetName = "/Reference",
			LatticeAnglesDatasetName = "/Lattice Angles",
			LatticeDimensionsDatasetName = "/Lattice Dimensions",
			LaueGroupDatasetName = "/Laue Group",
			SpaceGroupDatasetName = "/Space Group",
			NumberReflectorsDatasetName = "/Number Reflectors",
			ColorDatasetName = "/Color",
			DatabaseIdDatasetName = "/Database Id",
			PhaseIdDatasetName = "/Phase Id",
			PhaseGroupIdDatasetName = "/Phase Group Id",
			PseudoSymmetryDatasetName = "/Pseudo Symmetry",
			EdsRefSpectrumDatasetName = "/Reference Spectrum";
		#endregion

		#endregion

		#region Layered Image

		/// <summary>
		/// These are the Layered Image dataset names. Identifiers with Vfsd or SB are short forms
		/// of longer stored text; ProcessedSBDatasetName, for example, is "/Processed Static
		/// Background".
		/// </summary>
		internal const string
			MaxDeviationAngleDatasetName = "/Maximum Deviation Angle",
			AngleDatasetName = "/Angle",
			AxisDatasetName = "/Axis",
			LineThicknessDatasetName = "/Line Thickness",
			ModifiedDatasetName = "/Modified",
			BoundingBoxSizeDatasetName = "/Bounding Box Size",
			RelativeOffsetDatasetName = "/Relative Offset",
			RelativeSizeDatasetName = "/Relative Size",
			SamplePrimaryDirLabelsDatasetName = "/Sample Primary Direction Labels",
			SampleSurfaceDirLabelsDatasetName = "/Sample Surface Direction Labels",
			ProcessedPatternsDatasetName = "/Processed Patterns",
			UnprocessedPatternsDatasetName = "/Unprocessed Patterns",
			ProcessedSBDatasetName = "/Processed Static Background",
			UnprocessedSBDatasetName = "/Unprocessed Static Background",
			ProcessedVfsdImagesDatasetName = "/Processed Virtual Forescatter Detector Images",
			UnprocessedVfsdImagesDatasetName = "/Unprocessed Virtual Forescatter Detector Images";
		#endregion

		#region Features

		/// <summary>
		/// These are the feature dataset names. "/Feature Index" and "/Feature Parent Index" begin
		/// with the same text as FeatureGroupName's "/Feature", but as whole segments they remain
		/// distinct names.
		/// </summary>
		internal const string
			FeatureIndexDatasetName = "/Feature Index",
			FeatureParentIndexDatasetName = "/Feature Parent Index",
			FeatureReconstructedDatasetName = "/Feature Reconstructed",
			PhaseIndexDatasetName = "/Phase Index",
			ClassDatasetName = "/Class",
			SubclassesDatasetName = "/Subclasses",
			AreaDatasetName = "/Area",
			AspectRatioDatasetName = "/Aspect Ratio",
			BreadthDatasetName = "/Breadth",
			DirectionDatasetName = "/Direction",
			EqCircDiamDatasetName = "/Equivalent Circular Diameter",
			LengthDatasetName = "/Length",
			PerimeterDatasetName = "/Perimeter",
			ShapeDatasetName = "/Shape",
			GrayLevelMeanDatasetName = "/Gray Level Mean";
		#endregion

		#endregion

		#endregion
	}
}
