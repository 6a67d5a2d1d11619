/*
 * Holds the scan-grid metadata shared by image headers and moves it between the object and HDF5
 * datasets under a parent group. The grid cell counts, step sizes and project label are required:
 * the static Read returns them through out parameters and throws on the first dataset that cannot
 * be read. A subclass therefore reads them first, constructs itself with them, and then calls
 * ReadOptionalDatasets on the new instance. Optional values stay null unless their dataset reads,
 * and PopulateHDF5Group writes back only the values that are set, adding a Unit attribute to
 * several. Copy transfers just the optional values to a header built with its own required ones.
 */
using NORVOLOR.Interop.HDF.HDF5;
using System;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    // Common to ImageDataHeader and LayeredImageHeader
    // As per the base header, additional non-required metadata datasets for local analyses and the case of stage coordinates missing are not handled (but could be)
    public abstract class Header
    {
        /// <summary>
        /// The required values are fixed at construction and have no setters; nothing here checks
        /// them, so zero or negative counts or steps are stored as given.
        /// </summary>
        protected Header(int xcells, int ycells, float xstep, float ystep, string projectLabel)
        {
            XCells = xcells;
            YCells = ycells;
            XStep = xstep;
            YStep = ystep;
            ProjectLabel = projectLabel;
        }

        // As these datasets are required, there are no setters
        // This means they must be passed in the constructor
        public int XCells { get; }
        public int YCells { get; }
        public float XStep { get; }
        public float YStep { get; }
        public string ProjectLabel { get; }

        // Datasets for global analyses (nullable)
        public bool? DriftCorrection { get; set; }
        public string AnalysisLabel { get; set; }
        /// <summary>
        /// Kept as the text read from the file; it is never parsed as a date here.
        /// </summary>
        public string AcquisitionDate { get; set; }
        public string ProjectNotes { get; set; }
        public string ProjectFile { get; set; }
        public string SpecimenLabel { get; set; }
        public string SpecimenNotes { get; set; }
        public string SiteLabel { get; set; }
        public string SiteNotes { get; set; }
        public string AnalysisUniqueIdentifier { get; set; }
        /// <summary>
        /// Nullable floats let an absent dataset stay null instead of reading as 0.
        /// </summary>
        public float? Magnification { get; set; }
        public float? BeamVoltage { get; set; }
        public float? WorkingDistance { get; set; }
        public float? TiltAngle { get; set; }
        public float? TiltAxis { get; set; }

        // Datasets for local analyses (nullable)
        public StagePosition StagePosition { get; set; }
        /// <summary>
        /// Only the first two elements are read or written; the array stays null until a two-value
        /// dataset is read or a caller sets it.
        /// </summary>
        public float[] BoundingBoxSize { get; set; }
        public float[] RelativeOffset { get; set; }
        public float[] RelativeSize { get; set; }
        public int? FeatureIndex { get; set; }
        public bool? FeatureReconstructed { get; set; }
        public int? FeatureParentIndex { get; set; }

        // Common dataset reading (required)
        internal static void Read(long hdf5FileId, string parentGroupName, out int xcells, out int ycells, out float xstep, out float ystep, out string projectLabel)
        {
            // The order only affects errors: the first dataset that fails throws
            // H5NORVOLORException, the later ones are not attempted, and the caller receives no
            // values.
            ReadXCellsAndYCells(hdf5FileId, parentGroupName, out xcells, out ycells);
            ReadXStepAndYStep(hdf5FileId, parentGroupName, out xstep, out ystep);
            ReadProjectLabel(hdf5FileId, parentGroupName, out projectLabel);
        }

        // Helper method for reading required datasets
        private static void ReadDataset(HDF5Dataset dataset, long hdf5FileId, string parentGroupName)
        {
            // HDF5Dataset.Read reports failure by returning false; turning that into an exception
            // that names the dataset is what makes these datasets required.
            if (!dataset.Read(hdf5FileId, parentGroupName))
                throw new H5NORVOLORException(string.Format("Failed to read dataset {0}", dataset.Name));
        }

        // Required datasets (read)
        internal static void ReadXCellsAndYCells(long hdf5FileId, string parentGroupName, out int xcells, out int ycells)
        {
            // /X Cells
            int[] xCellsArray = new int[1];
            // A one-element buffer receives the scalar dataset, and the value is taken from index
            // 0 once the read has succeeded.
            HDF5Dataset xCellsDataset = new HDF5Dataset("/X Cells", xCellsArray);
            ReadDataset(xCellsDataset, hdf5FileId, parentGroupName);
            xcells = xCellsArray[0];

            // /Y Cells
            int[] yCellsArray = new int[1];
            HDF5Dataset yCellsDataset = new HDF5Dataset("/Y Cells", yCellsArray);
            ReadDataset(yCellsDataset, hdf5FileId, parentGroupName);
            ycells = yCellsArray[0];
        }

        /// <summary>
        /// Steps are read as floats, X before Y, and are written back with a Unit attribute of um,
        /// while the cell counts carry px.
        /// </summary>
        internal static void ReadXStepAndYStep(long hdf5FileId, string parentGroupName, out float xstep, out float ystep)
        {
            // /X Step
            float[] xStepArray = new float[1];
            HDF5Dataset xStepDataset = new HDF5Dataset("/X Step", xStepArray);
            ReadDataset(xStepDataset, hdf5FileId, parentGroupName);
            xstep = xStepArray[0];

            // /Y Step
            float[] yStepArray = new float[1];
            HDF5Dataset yStepDataset = new HDF5Dataset("/Y Step", yStepArray);
            ReadDataset(yStepDataset, hdf5FileId, parentGroupName);
            ystep = yStepArray[0];
        }

        internal static void ReadProjectLabel(long hdf5FileId, string parentGroupName, out string projectLabel)
        {
            // The label is read into a one-element string array, and its first element becomes the
            // label.
            string[] projectLabelArray = new string[1];
            HDF5Dataset projectLabelDataset = new HDF5Dataset("/Project Label", projectLabelArray);
            ReadDataset(projectLabelDataset, hdf5FileId, parentGroupName);
            projectLabel = projectLabelArray[0];
        }

        // Optional datasets (read)
        protected void ReadOptionalDatasets(long hdf5FileId, string parentGroupName)
        {
            // Dataset for global analyses (optional, not a library error if read fails)

            // /Analysis Label
            string[] analysisLabelArray = new string[1];
            HDF5Dataset analysisLabelDataset = new HDF5Dataset("/Analysis Label", analysisLabelArray);
            // Each optional value is assigned only when its read succeeds, so a missing dataset
            // raises nothing and leaves the property as it was, which is null for a freshly
            // constructed header.
            if (analysisLabelDataset.Read(hdf5FileId, parentGroupName))
                AnalysisLabel = analysisLabelArray[0];

            // /Drift Correction
            bool[] driftCorrectionArray = new bool[1];
            HDF5Dataset driftCorrectionDataset = new HDF5Dataset("/Drift Correction", driftCorrectionArray);
            // The nullable bool tells an absent dataset (null) apart from a stored false.
            if (driftCorrectionDataset.Read(hdf5FileId, parentGroupName))
                DriftCorrection = driftCorrectionArray[0];

            // /Acquisition Date
            string[] acquisitionDateArray = new string[1];
            HDF5Dataset acquisitionDateDataset = new HDF5Dataset("/Acquisition Date", acquisitionDateArray);
            if (acquisitionDateDataset.Read(hdf5FileId, parentGroupName))
                AcquisitionDate = acquisitionDateArray[0];

            // /Project Notes
            string[] projectNotesArray = new string[1];
            HDF5Dataset projectNotesDataset = new HDF5Dataset("/Project Notes", projectNotesArray);
            if (projectNotesDataset.Read(hdf5FileId, parentGroupName))
                ProjectNotes = projectNotesArray[0];

            // /Project File
            string[] projectFileArray = new string[1];
            HDF5Dataset projectFileDataset = new HDF5Dataset("/Project File", projectFileArray);
            if (projectFileDataset.Read(hdf5FileId, parentGroupName))
                ProjectFile = projectFileArray[0];

            // /Specimen Label
            string[] specimenLabelArray = new string[1];
            HDF5Dataset specimenLabelDataset = new HDF5Dataset("/Specimen Label", specimenLabelArray);
            if (specimenLabelDataset.Read(hdf5FileId, parentGroupName))
                SpecimenLabel = specimenLabelArray[0];

            // /Specimen Notes
            string[] specimenNotesArray = new string[1];
            HDF5Dataset specimenNotesDataset = new HDF5Dataset("/Specimen Notes", specimenNotesArray);
            if (specimenNotesDataset.Read(hdf5FileId, parentGroupName))
                SpecimenNotes = specimenNotesArray[0];

            // /Site Label
            string[] siteLabelArray = new string[1];
            HDF5Dataset siteLabelDataset = new HDF5Dataset("/Site Label", siteLabelArray);
            if (siteLabelDataset.Read(hdf5FileId, parentGroupName))
                SiteLabel = siteLabelArray[0];

            // /Site Notes
            string[] siteNotesArray = new string[1];
            HDF5Dataset siteNotesDataset = new HDF5Dataset("/Site Notes", siteNotesArray);
            if (siteNotesDataset.Read(hdf5FileId, parentGroupName))
                SiteNotes = siteNotesArray[0];

            // /Analysis Unique Identifier
            string[] analysisUniqueIdentifierArray = new string[1];
            HDF5Dataset analysisUniqueIdentifierDataset = new HDF5Dataset("/Analysis Unique Identifier", analysisUniqueIdentifierArray);
            if (analysisUniqueIdentifierDataset.Read(hdf5FileId, parentGroupName))
                AnalysisUniqueIdentifier = analysisUniqueIdentifierArray[0];

            // /Magnification
            float[] magnificationArray = new float[1];
            HDF5Dataset magnificationDataset = new HDF5Dataset("/Magnification", magnificationArray);
            // Float values are stored exactly as read; units such as the kV, mm and rad tagged on
            // write are not converted on read.
            if (magnificationDataset.Read(hdf5FileId, parentGroupName))
                Magnification = magnificationArray[0];

            // /Beam Voltage
            float[] beamVoltageArray = new float[1];
            HDF5Dataset beamVoltageDataset = new HDF5Dataset("/Beam Voltage", beamVoltageArray);
            if (beamVoltageDataset.Read(hdf5FileId, parentGroupName))
                BeamVoltage = beamVoltageArray[0];

            // /Working Distance
            float[] workingDistanceArray = new float[1];
            HDF5Dataset workingDistanceDataset = new HDF5Dataset("/Working Distance", workingDistanceArray);
            if (workingDistanceDataset.Read(hdf5FileId, parentGroupName))
                WorkingDistance = workingDistanceArray[0];

            // /Tilt Angle
            float[] tiltAngleArray = new float[1];
            HDF5Dataset tiltAngleDataset = new HDF5Dataset("/Tilt Angle", tiltAngleArray);
            if (tiltAngleDataset.Read(hdf5FileId, parentGroupName))
                TiltAngle = tiltAngleArray[0];

            // /Tilt Axis
            float[] tiltAxisArray = new float[1];
            HDF5Dataset tiltAxisDataset = new HDF5Dataset("/Tilt Axis", tiltAxisArray);
            if (tiltAxisDataset.Read(hdf5FileId, parentGroupName))
                TiltAxis = tiltAxisArray[0];

            // Datasets for local analyses (optional)
            StagePosition = StagePosition.Read(hdf5FileId, parentGroupName);

            // /Bounding Box Size
            float[] bboundingBoxSizeArray = new float[2];
            // One two-float buffer serves bounding box size, relative offset and relative size in
            // turn.
            HDF5Dataset boundingBoxSizeDataset = new HDF5Dataset("/Bounding Box Size", bboundingBoxSizeArray);
            // Copying the two values into a new array keeps BoundingBoxSize from sharing the
            // buffer that the next two reads overwrite.
            if (boundingBoxSizeDataset.Read(hdf5FileId, parentGroupName))
                BoundingBoxSize = new float[] { bboundingBoxSizeArray[0], bboundingBoxSizeArray[1] };

            // /Relative Offset
            HDF5Dataset relativeOffsetDataset = new HDF5Dataset("/Relative Offset", bboundingBoxSizeArray);
            // The same reuse applies here: the offset is copied into its own array before the
            // buffer is read into again for relative size.
            if (relativeOffsetDataset.Read(hdf5FileId, parentGroupName))
                RelativeOffset = new float[] { bboundingBoxSizeArray[0], bboundingBoxSizeArray[1] };

            // /Relative Size
            HDF5Dataset relativeSizeDataset = new HDF5Dataset("/Relative Size", bboundingBoxSizeArray);
            // A failed read leaves RelativeSize null, whatever values the shared buffer still
            // holds.
            if (relativeSizeDataset.Read(hdf5FileId, parentGroupName))
                RelativeSize = new float[] { bboundingBoxSizeArray[0], bboundingBoxSizeArray[1] };

            // /Feature Index
            int[] featureIndexArray = { default(int) };
            // The buffer starts at 0, so a stored 0 and a missing dataset are told apart only by
            // whether FeatureIndex is still null, not by the buffer.
            HDF5Dataset featureIndexDataset = new HDF5Dataset("/Feature Index", featureIndexArray);
            if (featureIndexDataset.Read(hdf5FileId, parentGroupName))
                FeatureIndex = featureIndexArray[0];

            // /Feature Parent Index
            featureIndexArray = new int[1];
            // The parent index gets a fresh buffer; FeatureIndex was already copied out as an int,
            // so the earlier buffer is no longer needed.
            HDF5Dataset featureParentIndexDataset = new HDF5Dataset("/Feature Parent Index", featureIndexArray);
            if (featureParentIndexDataset.Read(hdf5FileId, parentGroupName))
                FeatureParentIndex = featureIndexArray[0];

            // /Feature Reconstructed
            bool[] featureReconstructedArray = new bool[1];
            HDF5Dataset featureReconstructedDataset = new HDF5Dataset("/Feature Reconstructed", featureReconstructedArray);
            // Null here means the dataset was absent or could not be read, while false is a stored
            // value.
            if (featureReconstructedDataset.Read(hdf5FileId, parentGroupName))
                FeatureReconstructed = featureReconstructedArray[0];
        }

        // This is not added to the API, only used internally to migrate HDF5 files to the latest version
        protected void PopulateHDF5Group(ref HDF5Group headerGroup)
        {
            // Required datasets
            headerGroup.AddDataset("/X Cells", new int[] { XCells }).AddAttribute("Unit", "px");
            // Required values are always written: both cell counts carry Unit px, and the X and Y
            // steps carry Unit um.
            headerGroup.AddDataset("/Y Cells", new int[] { YCells }).AddAttribute("Unit", "px");
            headerGroup.AddDataset("/X Step", new float[] { XStep }).AddAttribute("Unit", "um");
            headerGroup.AddDataset("/Y Step", new float[] { YStep }).AddAttribute("Unit", "um");
            headerGroup.AddDataset("/Project Label", new string[] { ProjectLabel });

            // Stage position
            if (StagePosition != null)
                StagePosition.PopulateHDF5Group(ref headerGroup);

            // Optional datasets for global analyses
            if (AnalysisLabel != null)
                headerGroup.AddDataset("/Analysis Label", new string[] { AnalysisLabel });
            // Strings are skipped only when they are null, so an empty string is still written as
            // a dataset.
            if (ProjectNotes != null)
                headerGroup.AddDataset("/Project Notes", new string[] { ProjectNotes });
            if (ProjectFile != null)
                headerGroup.AddDataset("/Project File", new string[] { ProjectFile });
            if (SpecimenLabel != null)
                headerGroup.AddDataset("/Specimen Label", new string[] { SpecimenLabel });
            if (SpecimenNotes != null)
                headerGroup.AddDataset("/Specimen Notes", new string[] { SpecimenNotes });
            if (SiteLabel != null)
                headerGroup.AddDataset("/Site Label", new string[] { SiteLabel });
            if (SiteNotes != null)
                headerGroup.AddDataset("/Site Notes", new string[] { SiteNotes });
            if (AcquisitionDate != null)
                headerGroup.AddDataset("/Acquisition Date", new string[] { AcquisitionDate });
            if (AnalysisUniqueIdentifier != null)
                headerGroup.AddDataset("/Analysis Unique Identifier", new string[] { AnalysisUniqueIdentifier });

            // Optional attribute datasets for global analyses
            if (Magnification != null)
                headerGroup.AddDataset("/Magnification", new float[] { (float)Magnification });
            // Each cast follows its null check, so it always finds a value; beam voltage, working
            // distance and tilt angle get Unit attributes of kV, mm and rad, while magnification
            // and tilt axis get none.
            if (BeamVoltage != null)
                headerGroup.AddDataset("/Beam Voltage", new float[] { (float)BeamVoltage }).AddAttribute("Unit", "kV");
            if (WorkingDistance != null)
                headerGroup.AddDataset("/Working Distance", new float[] { (float)WorkingDistance }).AddAttribute("Unit", "mm");
            if (TiltAngle != null)
                headerGroup.AddDataset("/Tilt Angle", new float[] { (float)TiltAngle }).AddAttribute("Unit", "rad");
            if (TiltAxis != null)
                headerGroup.AddDataset("/Tilt Axis", new float[] { (float)TiltAxis });

            // DriftCorrection is written whenever it is set, including when it is false.
            if (DriftCorrection != null)
                headerGroup.AddDataset("/Drift Correction", new bool[] { (bool)DriftCorrection });

            // Optional datasets for local analyses
            if (BoundingBoxSize != null && BoundingBoxSize.Length > 1)
                headerGroup.AddDataset("/Bounding Box Size", new float[] { BoundingBoxSize[0], BoundingBoxSize[1] }).AddAttribute("Unit", "um");
            // Arrays with fewer than two elements are skipped, and only elements 0 and 1 are
            // written, so a three-element offset {1, 2, 3} is stored as {1, 2}; only the bounding
            // box size carries a Unit (um).
            if (RelativeOffset != null && RelativeOffset.Length > 1)
                headerGroup.AddDataset("/Relative Offset", new float[] { RelativeOffset[0], RelativeOffset[1] });
            if (RelativeSize != null && RelativeSize.Length > 1)
                headerGroup.AddDataset("/Relative Size", new float[] { RelativeSize[0], RelativeSize[1] });
            if (FeatureIndex != null)
                headerGroup.AddDataset("/Feature Index", new int[] { (int)FeatureIndex });
            if (FeatureParentIndex != null)
                headerGroup.AddDataset("/Feature Parent Index", new int[] { (int)FeatureParentIndex });
            if (FeatureReconstructed != null)
                headerGroup.AddDataset("/Feature Reconstructed", new bool[] { (bool)FeatureReconstructed });
        }

        // Copies only the optional datasets
        protected void Copy(Header newHeader)
        {
            // Optional datasets for global analyses
            newHeader.AnalysisLabel = AnalysisLabel;
            // Only optional values are copied because newHeader's constructor already fixed the
            // required ones, which lets a caller keep the metadata while using different grid
            // values.
            newHeader.DriftCorrection = DriftCorrection;
            newHeader.AcquisitionDate = AcquisitionDate;
            newHeader.ProjectNotes = ProjectNotes;
            newHeader.ProjectFile = ProjectFile;
            newHeader.SpecimenLabel = SpecimenLabel;
            newHeader.SpecimenNotes = SpecimenNotes;
            newHeader.SiteLabel = SiteLabel;
            newHeader.SiteNotes = SiteNotes;
            newHeader.AnalysisUniqueIdentifier = AnalysisUniqueIdentifier;
            newHeader.Magnification = Magnification;
            newHeader.BeamVoltage = BeamVoltage;
            newHeader.WorkingDistance = WorkingDistance;
            newHeader.TiltAngle = TiltAngle;
            newHeader.TiltAxis = TiltAxis;
            newHeader.StagePosition = StagePosition;

            // Optional datasets for local analyses
            newHeader.BoundingBoxSize = BoundingBoxSize;
            // Arrays are assigned, not cloned, so both headers share the same BoundingBoxSize,
            // RelativeOffset and RelativeSize instances, and a change made through one header is
            // seen through the other.
            newHeader.RelativeOffset = RelativeOffset;
            newHeader.RelativeSize = RelativeSize;
            newHeader.FeatureIndex = FeatureIndex;
            newHeader.FeatureParentIndex = FeatureParentIndex;
            newHeader.FeatureReconstructed = FeatureReconstructed;
        }
    }
}
