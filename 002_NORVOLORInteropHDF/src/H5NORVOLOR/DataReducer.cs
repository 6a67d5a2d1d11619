/*
 * Builds a smaller copy of an HDF5 acquisition file in one of three ways: by binning (keeping one
 * point per block), by cropping a rectangle, or by remapping with source indexes the caller
 * supplies for distortion correction. A fourth path keeps the full grid and replaces only the
 * phase list, phase and Euler data with caller-supplied arrays. The reducing entry points each
 * build a list of flat row-major source indexes, and a matching list of Euler element pairs, and
 * pass both to ReduceData. ReduceData copies the root datasets, reduces the EBSD, EDS and
 * data-processing groups, and copies image groups unchanged. Output point i is always read from
 * source point coordinates[i]. The constructor used decides which fields are set, and that in turn
 * picks the new step sizes and the bounding-box arithmetic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORVOLOR.Interop.HDF.HDF5;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Holds one source and one destination file together with the reduction settings. Each
    /// constructor sets up a single mode, and all later work reads these readonly fields.
    /// </summary>
    internal class DataReducer
    {
        /// <summary>
        /// The source file. Every call made on it here reads data or queries it for paths, groups
        /// or existence.
        /// </summary>
        private readonly H5NORVOLORFile originalH5oinaFile;
        /// <summary>
        /// The destination file. All output is written here, and its CurrentAcquisitionIndex builds
        /// the paths for the pattern, spectrum and electron image datasets this class creates
        /// directly.
        /// </summary>
        private readonly H5NORVOLORFile reducedH5oinaFile;

        /// <summary>
        /// The crop and distortion constructors pass 1 here. It multiplies the step sizes, scales
        /// the bounding box, sets the sampling stride in GetCoordinatesForBinning, and sets the
        /// lower limit in the EDS size check.
        /// </summary>
        private readonly uint binningFactor;

        /// <summary>
        /// Stays 0 under the binning constructor, so RecalculateBoundingBox shifts no relative
        /// offset in that mode. In cropping it is cast to uint as the first column index.
        /// </summary>
        private readonly float offsetX; // Relative for Distortion correction, pixels for cropping
        private readonly float offsetY;
        /// <summary>
        /// Together with the offsets, these describe a rectangle of widthX by heightY source cells.
        /// Under the other constructors they stay 0.
        /// </summary>
        private readonly int widthX; // Only used for cropping
        private readonly int heightY;

        /// <summary>
        /// Set only by the distortion constructor. It makes GetNewXStepYStep return stepX/stepY as
        /// given, and sends RecalculateBoundingBox down its distortion branch.
        /// </summary>
        private readonly bool newStepAndOffsetDefined; // Only used for Distortion correction
        /// <summary>
        /// New step sizes written into the reduced headers as given, instead of the old steps times
        /// binningFactor.
        /// </summary>
        private readonly float stepX;
        private readonly float stepY;

        /// <summary>
        /// Binning mode. The factor is both the stride between kept points and the multiplier for
        /// the step size, so a factor of 2 keeps every second column of every second row and
        /// doubles each step.
        /// </summary>
        internal DataReducer(H5NORVOLORFile originalH5oinaFile, H5NORVOLORFile reducedH5oinaFile, uint binningFactor)
        {
            this.originalH5oinaFile = originalH5oinaFile;
            this.reducedH5oinaFile = reducedH5oinaFile;
            this.binningFactor = binningFactor;
        }

        /// <summary>
        /// Crop mode. Chaining with a factor of 1 keeps the step sizes unchanged and makes the
        /// bounding-box scale follow only the change in cell count.
        /// </summary>
        internal DataReducer(H5NORVOLORFile originalH5oinaFile, H5NORVOLORFile reducedH5oinaFile,
            int offsetX, int offsetY, int widthX, int heightY)
            : this(originalH5oinaFile, reducedH5oinaFile, 1U)
        {
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.widthX = widthX;
            this.heightY = heightY;
        }
        
        /// <summary>
        /// Distortion mode. Here the offsets are relative values copied straight into
        /// RelativeOffset, not pixel positions.
        /// </summary>
        internal DataReducer(H5NORVOLORFile originalH5oinaFile, H5NORVOLORFile reducedH5oinaFile,
            float relativeOffsetX, float relativeOffsetY, float stepX, float stepY)
            : this(originalH5oinaFile, reducedH5oinaFile, 1U)
        {
            newStepAndOffsetDefined = true;
            this.stepX = stepX;
            this.stepY = stepY;
            offsetX = relativeOffsetX;
            offsetY = relativeOffsetY;
        }
        /// <summary>
        /// Copies the whole acquisition at its original grid size, substituting the given phases,
        /// phase and Euler arrays for the EBSD ones. Those arrays are written as passed, so they
        /// should cover XCells*YCells points. The data-processing group is not copied here. The
        /// method returns true whenever it finishes.
        /// </summary>
        internal bool ModifyPhasesData(IReadOnlyCollection<PhaseInformation> phases,
            byte[] phase, float[] euler1, float[] euler2, float[] euler3)
        {
            // Root-level groups and datasets
            originalH5oinaFile.ReadRootLevelDatasets(out var h5oinaVersion, out var formatIdentifier);
            // Both this method and ReduceData start by copying the root-level datasets verbatim,
            // so the destination keeps the source's version and format identifier.
            reducedH5oinaFile.WriteRootLevelDatasets(h5oinaVersion, formatIdentifier);

            // EBSD Group
            var header = originalH5oinaFile.ReadEbsdHeader();
            // Total number of grid points, used as the size of every per-point buffer. For
            // example, 100 by 80 cells gives 8000.
            var stepCount = header.XCells * header.YCells;
            // The header is written unchanged, unlike the reducing path, which rewrites cell
            // counts, steps and the bounding box.
            reducedH5oinaFile.WriteEbsdHeader(header);
            reducedH5oinaFile.WriteEbsdPhasesToHeader(H5NORVOLORGroupType.EBSD, phases);
            reducedH5oinaFile.WriteEbsdPhaseData(H5NORVOLORGroupType.EBSD, phase);
            reducedH5oinaFile.WriteEbsdEuler(H5NORVOLORGroupType.EBSD, euler1, euler2, euler3);

            // A single byte buffer serves band contrast, band slope, bands and error in turn. A
            // dataset is written only when its Read call returns true, so a dataset that cannot be
            // read is left out of the destination without raising an error.
            var byteData = new byte[stepCount];
            if (originalH5oinaFile.ReadEbsdBandContrast(ref byteData))
                reducedH5oinaFile.WriteEbsdBandContrast(byteData);

            // Delete the data for reuse
            Array.Clear(byteData, 0, stepCount);
            if (originalH5oinaFile.ReadEbsdBandSlope(ref byteData))
                reducedH5oinaFile.WriteEbsdBandSlope(byteData);

            Array.Clear(byteData, 0, stepCount);
            if (originalH5oinaFile.ReadEbsdBands(H5NORVOLORGroupType.EBSD, ref byteData))
                reducedH5oinaFile.WriteEbsdBands(H5NORVOLORGroupType.EBSD, byteData);

            // These X/Y buffers are reused for beam position, pattern centre and XY data, and then
            // passed to CopyEdsData, which reuses them when the EDS grid has the same size.
            var floatDataX = new float[stepCount];
            var floatDataY = new float[stepCount];
            if (originalH5oinaFile.ReadEbsdBeamPositionXY(ref floatDataX, ref floatDataY))
                reducedH5oinaFile.WriteEbsdBeamPositionXY(floatDataX, floatDataY);
            // A single float buffer is shared by detector distance, mean angular deviation and
            // pattern quality, and is cleared before each reuse.
            var floatData = new float[stepCount];
            if (originalH5oinaFile.ReadEbsdDetectorDistance(H5NORVOLORGroupType.EBSD, ref floatData))
                reducedH5oinaFile.WriteEbsdDetectorDistance(H5NORVOLORGroupType.EBSD, floatData);

            Array.Clear(byteData, 0, stepCount);
            if (originalH5oinaFile.ReadEbsdError(H5NORVOLORGroupType.EBSD, ref byteData))
                reducedH5oinaFile.WriteEbsdError(H5NORVOLORGroupType.EBSD, byteData);

            Array.Clear(floatData, 0, stepCount);
            if (originalH5oinaFile.ReadEbsdMeanAngularDeviation(H5NORVOLORGroupType.EBSD, ref floatData))
                reducedH5oinaFile.WriteEbsdMeanAngularDeviation(H5NORVOLORGroupType.EBSD, floatData);

            Array.Clear(floatDataX, 0, stepCount);
            Array.Clear(floatDataY, 0, stepCount);
            if (originalH5oinaFile.ReadEbsdPatternCenterXY(H5NORVOLORGroupType.EBSD, ref floatDataX, ref floatDataY))
                reducedH5oinaFile.WriteEbsdPatternCenterXY(H5NORVOLORGroupType.EBSD, floatDataX, floatDataY);

            // Delete the data for reuse
            Array.Clear(floatData, 0, stepCount);
            if (originalH5oinaFile.ReadEbsdPatternQuality(ref floatData))
                reducedH5oinaFile.WriteEbsdPatternQuality(floatData);

            Array.Clear(floatDataX, 0, stepCount);
            Array.Clear(floatDataY, 0, stepCount);
            if (originalH5oinaFile.ReadEbsdXYData(ref floatDataX, ref floatDataY))
                reducedH5oinaFile.WriteEbsdXYData(floatDataX, floatDataY);

            // EDS Group
            if (originalH5oinaFile.IsEdsGroupPresent()) CopyEdsData(stepCount, floatDataX, floatDataY); // Default Detector
            // Numbered detectors are tried from 1 upward, and the loop stops at the first number
            // with no group. The byte.MaxValue check keeps the byte counter from wrapping, so the
            // highest detector copied is 254.
            for (byte detectorNumber = 1; originalH5oinaFile.IsEdsGroupPresent(detectorNumber) && detectorNumber < byte.MaxValue; ++detectorNumber)
                CopyEdsData(stepCount, floatDataX, floatDataY, detectorNumber); // Multiple Detectors

            // Secondary Images
            if (originalH5oinaFile.IsElectronImageGroupPresent()) CopyElectronImages();

            // Layered Image Groups
            if (originalH5oinaFile.IsLayeredImageGroupPresent()) CopyLayeredImages();

            // Failures surface only as exceptions from the callees or as optional datasets that
            // are skipped.
            return true;
        }

        /// <summary>
        /// The caller supplies one flat row-major source index per output point, in output order,
        /// plus the new grid size. That size is written into the headers as given and is not
        /// derived from the index count.
        /// </summary>
        internal bool DistortionCorrectData(int newXCells, int newYCells, ulong[] coordinates)
        {
            // Each index expands to three (index, column) pairs, so the Euler dataset can be read
            // one angle at a time.
            var coordinatesEuler = GetCoordinatesEuler(coordinates);
            return ReduceData(newXCells, newYCells, coordinates, coordinatesEuler, null);
        }

        /// <summary>
        /// Crops the offset/width/height rectangle set in the constructor. bits optionally marks
        /// points to keep: its entries are indexed by source point, and false entries get their
        /// EBSD phase, Euler, error and bands zeroed.
        /// </summary>
        internal bool CropData(BitArray bits, int originalXCells, int originalYCells)
        {
            GetCoordinatesForCropping((uint)originalXCells, out var newXCells, out var newYCells,
                out var coordinates, out var coordinatesEuler);

            BitArray bitsForCrop = null;
            // The mask is used only when it covers the whole original grid. Any other length, or
            // null, leaves bitsForCrop null, so nothing is zeroed.
            if (bits != null && bits.Length == originalXCells * originalYCells)
            {
                // The mask is re-indexed by output position. For a 4-wide grid cropped at (1,1)
                // with size 2x2, the coordinates are 5, 6, 9, 10, so bitsForCrop[0] takes bits[5]
                // and bitsForCrop[3] takes bits[10].
                bitsForCrop = new BitArray(coordinates.Length);
                for (var i = 0; i < coordinates.Length; ++i)
                    bitsForCrop[i] = bits[(int) coordinates[i]];
            }

            return ReduceData(newXCells, newYCells, coordinates, coordinatesEuler, bitsForCrop);
        }

        /// <summary>
        /// Binning keeps only the first point of each binningFactor-sized block and does not
        /// average the others. No mask is applied.
        /// </summary>
        internal bool BinData(int originalXCells, int originalYCells)
        {
            GetCoordinatesForBinning((uint)originalXCells, (uint)originalYCells, out var newXCells, out var newYCells,
                out var coordinates, out var coordinatesEuler);
            return ReduceData(newXCells, newYCells, coordinates, coordinatesEuler, null);
        }

        /// <summary>
        /// Shared core of the three reducing modes. Only the EDS step affects the return value;
        /// problems in EBSD or data processing are raised as H5NORVOLORException.
        /// </summary>
        private bool ReduceData(int newXCells, int newYCells, ulong[] coordinates, ulong[] coordinatesEuler, BitArray bits)
        {
            // Root-level groups and datasets
            originalH5oinaFile.ReadRootLevelDatasets(out var h5oinaVersion, out var formatIdentifier);
            reducedH5oinaFile.WriteRootLevelDatasets(h5oinaVersion, formatIdentifier);

            // EBSD, EDS and Secondary Image groups
            var result = true;
            // The EBSD group is reduced first, and any failure inside it throws rather than
            // clearing result.
            if (originalH5oinaFile.IsEbsdGroupPresent())
                ReduceEbsdData(newXCells, newYCells, coordinates, coordinatesEuler, bits);

            if (originalH5oinaFile.IsEdsGroupPresent())
                result &= ReduceEdsData(newXCells, newYCells, coordinates); // Default Detector
            for (byte detectorNumber = 1; originalH5oinaFile.IsEdsGroupPresent(detectorNumber) && detectorNumber < byte.MaxValue; ++detectorNumber)
                result &= ReduceEdsData(newXCells, newYCells, coordinates, detectorNumber); // Multiple Detectors

            // Electron and layered images are copied at full size. The selected coordinates are
            // not applied to them.
            if (originalH5oinaFile.IsElectronImageGroupPresent()) CopyElectronImages();

            if (originalH5oinaFile.IsLayeredImageGroupPresent()) CopyLayeredImages();

            // Data-processing results use the same coordinates, so their points stay aligned with
            // the reduced EBSD points.
            if (originalH5oinaFile.IsDataProcessingGroupPresent())
                ReduceDataProcessing(coordinates, coordinatesEuler, newXCells, newYCells);

            return result;
        }

        /// <summary>
        /// Writes the reduced EBSD header first, then patterns and VFSD images, then the shared
        /// per-point datasets, and finally the EBSD-only datasets read at the same coordinates.
        /// </summary>
        private void ReduceEbsdData(int newXCells, int newYCells, ulong[] coordinates, ulong[] coordinatesEuler, BitArray bits)
        {
            var sourceEbsdHeader = originalH5oinaFile.ReadEbsdHeader();

            // The header copy gets the caller's new cell counts along with steps scaled or
            // replaced according to the mode.
            GetNewXStepYStep(sourceEbsdHeader.XStep, sourceEbsdHeader.YStep, out var newXStep, out var newYStep);
            var reducedEbsdHeader = sourceEbsdHeader.Copy(newXCells, newYCells, newXStep, newYStep);
            // Runs before the header is written, so the adjusted bounding box, offset and size are
            // saved with it.
            RecalculateBoundingBox(sourceEbsdHeader, reducedEbsdHeader);

            reducedH5oinaFile.WriteEbsdHeader(reducedEbsdHeader);

            // Both helpers return without doing anything when the pattern or image dimensions are
            // missing or not positive.
            CopyStaticBackgroundAndReducePatternsDatasets(sourceEbsdHeader.PatternHeight, sourceEbsdHeader.PatternWidth, coordinates);
            ReduceLowResVFSDPatternsDatasets(sourceEbsdHeader.VfsdImageHeight, sourceEbsdHeader.VfsdImageWidth, coordinates);
            
            var newDataCount = coordinates.Length;
            // Returns the source data path and three buffers of coordinates.Length elements. On
            // return they still hold the error, bands and mean angular deviation values, which is
            // why each one is cleared before being reused below.
            var ebsdDataPath = ReduceEbsdCommonDatasets(coordinates, coordinatesEuler, H5NORVOLORGroupType.EBSD, bits,
                out var byteArray1, out var byteArray2, out var floatArray);

            // Band Contrast
            Array.Clear(byteArray1, 0, newDataCount);
            // For every dataset below, ReadSelectedElements returning true means the data was
            // read. If it returns false, dataRead tells whether the dataset exists: a missing
            // dataset is skipped, while one that exists but could not be read throws.
            var byteData = new HDF5Dataset("/Band Contrast", byteArray1);
            if (byteData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out var dataRead))
                reducedH5oinaFile.WriteEbsdBandContrast(byteArray1);
            else if (dataRead)
                throw new H5NORVOLORException(ebsdDataPath + byteData.Name + " dataset is present but its data could not be read");

            // Band Slope
            Array.Clear(byteArray2, 0, newDataCount);
            byteData = new HDF5Dataset("/Band Slope", byteArray2);
            if (byteData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataRead))
                reducedH5oinaFile.WriteEbsdBandSlope(byteArray2);
            else if (dataRead)
                throw new H5NORVOLORException(ebsdDataPath + byteData.Name + " dataset is present but its data could not be read");
            
            // Pattern Quality
            Array.Clear(floatArray, 0, newDataCount);
            var floatData = new HDF5Dataset("/Pattern Quality", floatArray);
            if (floatData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataRead))
                reducedH5oinaFile.WriteEbsdPatternQuality(floatArray);
            else if (dataRead)
                throw new H5NORVOLORException(ebsdDataPath + floatData.Name + " dataset is present but its data could not be read");

            // Detector Distance
            Array.Clear(floatArray, 0, newDataCount);
            floatData = new HDF5Dataset("/Detector Distance", floatArray);
            if (floatData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataRead))
                reducedH5oinaFile.WriteEbsdDetectorDistance(H5NORVOLORGroupType.EBSD, floatArray);
            else if (dataRead)
                throw new H5NORVOLORException(ebsdDataPath + floatData.Name + " dataset is present but its data could not be read");
            
            // XY data
            var floatArrayX = new float[newDataCount];
            var floatArrayY = new float[newDataCount];
            // Allocated fresh rather than taken from ReduceEbsdCommonDatasets, which supplies only
            // one float buffer.
            var floatDataX = new HDF5Dataset("/X", floatArrayX);
            var floatDataY = new HDF5Dataset("/Y", floatArrayY);
            // The single & makes both reads run, so both out flags are always assigned. An
            // exception is thrown only if both datasets exist; if only one of them exists, the
            // pair is skipped without error.
            if (floatDataX.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out var dataReadX) &
                floatDataY.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out var dataReadY))
                reducedH5oinaFile.WriteEbsdXYData(floatArrayX, floatArrayY);
            else if (dataReadX & dataReadY)
                throw new H5NORVOLORException(
                    "X and Y datasets are present under " + ebsdDataPath + " group but the data could not be read");

            // Beam position data
            Array.Clear(floatArrayX, 0, newDataCount);
            Array.Clear(floatArrayY, 0, newDataCount);
            // The X/Y buffers were cleared above and are reused for each coordinate pair, with the
            // same rules for when a pair is written, skipped or rejected.
            floatDataX = new HDF5Dataset("/Beam Position X", floatArrayX);
            floatDataY = new HDF5Dataset("/Beam Position Y", floatArrayY);
            if (floatDataX.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataReadX) &
                floatDataY.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataReadY))
                reducedH5oinaFile.WriteEbsdBeamPositionXY(floatArrayX, floatArrayY);
            else if (dataReadX & dataReadY)
                throw new H5NORVOLORException(
                    "Beam Position X and Y datasets are present under " + ebsdDataPath + " group but the data could not be read");

            // Pattern Center data
            Array.Clear(floatArrayX, 0, newDataCount);
            Array.Clear(floatArrayY, 0, newDataCount);
            floatDataX = new HDF5Dataset("/Pattern Center X", floatArrayX);
            floatDataY = new HDF5Dataset("/Pattern Center Y", floatArrayY);
            if (floatDataX.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataReadX) &
                floatDataY.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataReadY))
                reducedH5oinaFile.WriteEbsdPatternCenterXY(H5NORVOLORGroupType.EBSD, floatArrayX, floatArrayY);
            else if (dataReadX & dataReadY)
                throw new H5NORVOLORException(
                    "Pattern Center X and Y datasets are present under " + ebsdDataPath + " group but the data could not be read");
        }

        /// <summary>
        /// Static backgrounds are whole images stored once per scan, so they are copied complete.
        /// Pattern datasets are per point and are reduced to the selected coordinates.
        /// </summary>
        private void CopyStaticBackgroundAndReducePatternsDatasets(int? patternHeight, int? patternWidth, ulong[] coordinates)
        {
            // Returning early when either dimension is unknown, zero or negative also skips every
            // pattern and background dataset.
            if (!patternHeight.HasValue || !patternWidth.HasValue) return;
            var pHeight = patternHeight.Value;
            var pWidth = patternWidth.Value;
            if (pHeight <= 0 || pWidth <= 0) return;

            // One call reports which of the four pattern and background datasets exist under the
            // source EBSD data group. Only those that exist are processed.
            originalH5oinaFile.EbsdDataGroupPatternsDatasetsExist(out var unprocessedPatternsDatasetExist, out var processedStaticBackgroundDatasetExist,
                out var processedPatternsDatasetExist, out var unprocessedStaticBackgroundDatasetExist);
            
            if (processedStaticBackgroundDatasetExist) CopyStaticBackgroundDataset(pHeight, pWidth, false);
            if (unprocessedStaticBackgroundDatasetExist) CopyStaticBackgroundDataset(pHeight, pWidth, true);

            if (unprocessedPatternsDatasetExist) ReducePatternsDataset(pHeight, pWidth, coordinates, false, false);
            if (processedPatternsDatasetExist) ReducePatternsDataset(pHeight, pWidth, coordinates, true, false);
        }

        /// <summary>
        /// Same as the pattern step, but for the low-resolution VFSD image datasets. There is no
        /// background dataset to copy here.
        /// </summary>
        private void ReduceLowResVFSDPatternsDatasets(int? imageHeight, int? imageWidth, ulong[] coordinates)
        {
            if (!imageHeight.HasValue || !imageWidth.HasValue) return;
            var pHeight = imageHeight.Value;
            var pWidth = imageWidth.Value;
            if (pHeight <= 0 || pWidth <= 0) return;
            
            originalH5oinaFile.EbsdDataGroupLowResVFSDImagesDatasetsExist(
                out var unprocessedLowResImagesDatasetExist, out var processedLowResImagesDatasetExist
                );

            if (unprocessedLowResImagesDatasetExist) ReducePatternsDataset(pHeight, pWidth, coordinates, false, true);
            if (processedLowResImagesDatasetExist) ReducePatternsDataset(pHeight, pWidth, coordinates, true, true);
        }

        /// <summary>
        /// The unprocessed background takes twice as many bytes per pixel. A 156 by 128 image gives
        /// 19968 bytes processed and 39936 unprocessed.
        /// </summary>
        private void CopyStaticBackgroundDataset(int pHeight, int pWidth, bool isUnprocessed)
        {
            var dataLen = isUnprocessed ? 2 * pHeight * pWidth : pHeight * pWidth;
            var datasetPathInSource = isUnprocessed ? "/Unprocessed Static Background" : "/Processed Static Background";
            var backgroundData = new byte[dataLen];
            // A failed read here throws because the caller checked beforehand that this dataset
            // exists.
            if (!originalH5oinaFile.ReadEbsdStaticBackgroundFromHeader(pHeight, pWidth, ref backgroundData, isUnprocessed))
                throw new H5NORVOLORException("Failed to open " + datasetPathInSource + " dataset of the source file");
            reducedH5oinaFile.WriteEbsdStaticBackgroundToHeader(pHeight, pWidth, backgroundData, isUnprocessed);
        }

        /// <summary>
        /// Copies one pattern per selected point, reading source pattern coordinates[x] into
        /// destination slot x.
        /// </summary>
        private void ReducePatternsDataset(int pHeight, int pWidth, ulong[] coordinates, bool isUnprocessed, bool isLowResVFSDs)
        {
            var dataLen = isUnprocessed ? 2 * pHeight * pWidth : pHeight * pWidth;
            // The dataset name is used only in error messages.
            var datasetNameInSource = EbsdPatternsDataset.GetName(isUnprocessed, isLowResVFSDs);
            var trueLen = (ulong)coordinates.Length;
            // The using declaration keeps the reader open until the method ends, after the copy
            // loop.
            using var readerPatterns = new EbsdPatternsDataset(originalH5oinaFile.Hdf5FileId, originalH5oinaFile.CurrentAcquisitionIndex);
            
            // Validate source patterns dataset
            var opened = readerPatterns.Open(pHeight, pWidth, isUnprocessed, isLowResVFSDs, out var sourcePatternCount);
            // The count check runs before the open check. A source holding fewer patterns than the
            // number of selected points is skipped without error, and the failed-open exception is
            // reached only when the count is large enough.
            if (sourcePatternCount < trueLen) return;
            if (!opened)
                throw new H5NORVOLORException("Failed to open " + datasetNameInSource + " dataset of the source file");

            // Write the new patterns
            using var writerPatterns = new EbsdPatternsDataset(reducedH5oinaFile.Hdf5FileId, reducedH5oinaFile.CurrentAcquisitionIndex);
            // The destination dataset is sized for exactly the selected points.
            if (!writerPatterns.Create(trueLen, pHeight, pWidth, isUnprocessed, isLowResVFSDs))
                throw new H5NORVOLORException("Failed to create " + datasetNameInSource + " dataset in the destination file");
            var pattern = new byte[dataLen];
            // A single buffer of dataLen bytes is overwritten for every pattern. With coordinates
            // 5, 6, 9, 10, source patterns 5, 6, 9 and 10 become destination patterns 0 to 3.
            for (ulong x = 0; x < trueLen; ++x)
            {
                readerPatterns.ReadPattern(coordinates[x], ref pattern);
                writerPatterns.WritePattern(x, pattern);
            }
        }

        /// <summary>
        /// Copies one EDS detector group at full size. pixelCount comes from the EBSD grid and is
        /// replaced when the EDS grid differs. Because the array parameters are passed by value,
        /// any reallocation stays local to this call.
        /// </summary>
        private void CopyEdsData(int pixelCount, float[] floatArrayX, float[] floatArrayY, byte? detectorNumber = null)
        {
            var edsHeader = originalH5oinaFile.ReadEdsHeader(detectorNumber);
            // When the EDS grid matches the EBSD grid, the caller's X/Y buffers are cleared and
            // reused. Otherwise new buffers of the EDS size are allocated.
            if (pixelCount == edsHeader.XCells * edsHeader.YCells)
            {
                Array.Clear(floatArrayX, 0, pixelCount);
                Array.Clear(floatArrayY, 0, pixelCount);
            }
            else
            {
                pixelCount = edsHeader.XCells * edsHeader.YCells;
                floatArrayX = new float[pixelCount];
                floatArrayY = new float[pixelCount];
            }
            var floatArray1 = new float[pixelCount];
            var floatArray2 = new float[pixelCount];
            // Reads the EDS per-point data into the four arrays, which are then written together
            // with the unchanged header.
            originalH5oinaFile.ReadEdsData(ref floatArray1, ref floatArray2, ref floatArrayX, ref floatArrayY, detectorNumber);

            reducedH5oinaFile.WriteEdsHeaderAndData(
                edsHeader, floatArray1, floatArray2, floatArrayX, floatArrayY, detectorNumber);

            var numChannels = edsHeader.NumberChannels ?? 0;
            // A single-pixel EDS acquisition with a known channel count also gets its one spectrum
            // copied.
            if (edsHeader.XCells * edsHeader.YCells == 1 && numChannels > 0)
            {
                // Single pixel, write /processed/Spectrum
                var data = new int[numChannels];
                if (originalH5oinaFile.ReadEdsSpectrum(ref data, detectorNumber))
                    reducedH5oinaFile.WriteEdsSpectrum(data, detectorNumber); // Write spectrum data to a new destination file
            }

            // Copy EDS maps for each type present 
            foreach (EdsDataType edsDataType in Enum.GetValues(typeof(EdsDataType)))
            {
                // Every EdsDataType value is tried in turn. A type is written only when the source
                // returns at least one map for it.
                var peaks = originalH5oinaFile.ReadEdsMap(edsDataType, pixelCount, detectorNumber);
                if (peaks != null && peaks.Count > 0)
                    reducedH5oinaFile.WriteEdsMap(edsDataType, peaks, detectorNumber);
            }

            // The EDS feature data, when present, is copied unchanged.
            var feature = originalH5oinaFile.ReadEdsFeature(detectorNumber);
            if (feature != null)
                reducedH5oinaFile.WriteEdsFeature(feature, detectorNumber);
        }
        
        /// <summary>
        /// Reduces the EDS spectrum cube to one spectrum per selected point. It returns at once
        /// when the source has no spectrum group for this detector.
        /// </summary>
        private void ReduceEdsDataCubeDataset(int numChannelsSource, ulong[] coordinates, byte? detectorNumber = null)
        {
            if (!(detectorNumber.HasValue
                    ? originalH5oinaFile.IsEdsSpectrumGroupPresent(detectorNumber.Value)
                    : originalH5oinaFile.IsEdsSpectrumGroupPresent()
                )) return;
            
            var edsSpectrumDatasetNameInSource = "/Spectrum";
            var trueLen = (ulong)coordinates.Length;
            using var readerSpectrumDataset = new EdsSpectrumDataset(originalH5oinaFile.Hdf5FileId, originalH5oinaFile.CurrentAcquisitionIndex, detectorNumber);

            // Validate source spectrum dataset
            var opened = readerSpectrumDataset.Open(out var numChannels, out var sourceSpectrumCount);
            // As with patterns, a source holding fewer spectra than selected points is skipped
            // without error before the open result is checked.
            if (sourceSpectrumCount < trueLen) return;
            if (!opened)
                throw new H5NORVOLORException("Failed to open " + edsSpectrumDatasetNameInSource + " dataset of the source file");
            // The channel count from the header must match the dataset's, because the copy buffer
            // below is sized from the dataset.
            if (numChannelsSource != (long)numChannels)
                throw new H5NORVOLORException(
                    $"Number of Channels in {edsSpectrumDatasetNameInSource} dataset of the source file: expected {numChannelsSource} but actual {numChannels}"
                );

            // Create one for the new x y step size
            using var writerSpectrumDataset = new EdsSpectrumDataset(reducedH5oinaFile.Hdf5FileId, reducedH5oinaFile.CurrentAcquisitionIndex, detectorNumber);
            // The destination cube holds numChannels values for each of the trueLen points.
            if (!writerSpectrumDataset.Create(numChannels, trueLen)) throw new H5NORVOLORException("Failed to create /Spectrum dataset in the destination file");
            var spectrumData = new int[numChannels];
            // Each source spectrum coordinates[x] is written to row x, reusing one int buffer.
            for (ulong x = 0; x < trueLen; ++x)
            {
                readerSpectrumDataset.ReadSingleSpectrum(ref spectrumData, coordinates[x]);
                writerSpectrumDataset.WriteSingleSpectrum(spectrumData, x);
            }
        }
        
        /// <summary>
        /// Reduces one EDS detector group using the EBSD-derived coordinates, so the EDS datasets
        /// are indexed as if they lie on that same grid. Returns false, and writes nothing, when
        /// the size check fails.
        /// </summary>
        private bool ReduceEdsData(int newXCells, int newYCells, ulong[] coordinates, byte? detectorNumber = null)
        {
            var edsHeader = originalH5oinaFile.ReadEdsHeader(detectorNumber);
            // The EDS grid must be strictly larger than both the binning factor and the new grid
            // in each direction. For example, with a factor of 2, a 100x80 EDS grid reduced to
            // 50x40 goes ahead, while a crop that keeps the full width returns false.
            if (edsHeader.XCells <= binningFactor || edsHeader.YCells <= binningFactor ||
                edsHeader.XCells <= newXCells || edsHeader.YCells <= newYCells)
                return false;

            // For acquisition 1 and detector 2 this gives "/1/EDS2/Data". The default detector
            // gives "/1/EDS/Data".
            var edsDataPath = "/" + originalH5oinaFile.CurrentAcquisitionIndex + "/EDS";
            if (detectorNumber.HasValue) edsDataPath += detectorNumber.Value;
            edsDataPath += "/Data";
            if (!HDF5Group.Exists(originalH5oinaFile.Hdf5FileId, edsDataPath))
                throw new H5NORVOLORException("No EDS data to reduce");

            // Mandatory dataset
            var newDataCount = coordinates.Length;
            // Live Time is required: whether it is missing or unreadable, the whole reduction
            // stops with an exception.
            var liveTimeArray = new float[newDataCount];
            var floatData = new HDF5Dataset("/Live Time", liveTimeArray);
            if (!floatData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, edsDataPath, coordinates, out var dataRead))
                throw dataRead
                    ? new H5NORVOLORException(edsDataPath + floatData.Name + " dataset could not be read")
                    : new H5NORVOLORException(edsDataPath + floatData.Name + " mandatory dataset is not present");

            // Other (optional) datasets
            var realTimeArray = new float[newDataCount];
            floatData = new HDF5Dataset("/Real Time", realTimeArray);
            if (!floatData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, edsDataPath, coordinates, out dataRead))
            {
                // A missing optional dataset is passed on as null to WriteEdsHeaderAndData.
                realTimeArray = null;
                if (dataRead)
                    throw new H5NORVOLORException(edsDataPath + floatData.Name + " dataset is present but its data could not be read");
            }

            var xArray = new float[newDataCount];
            floatData = new HDF5Dataset("/X", xArray);
            if (!floatData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, edsDataPath, coordinates, out dataRead))
            {
                xArray = null;
                if (dataRead)
                    throw new H5NORVOLORException(edsDataPath + floatData.Name + " dataset is present but its data could not be read");
            }

            var yArray = new float[newDataCount];
            floatData = new HDF5Dataset("/Y", yArray);
            if (!floatData.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, edsDataPath, coordinates, out dataRead))
            {
                yArray = null;
                if (dataRead)
                    throw new H5NORVOLORException(edsDataPath + floatData.Name + " dataset is present but its data could not be read");
            }


            // Steps and bounding box are updated the same way as for EBSD, but from the EDS
            // header's own values.
            GetNewXStepYStep(edsHeader.XStep, edsHeader.YStep, out var newXStep, out var newYStep);
            var edsHeaderNew = edsHeader.Copy(newXCells, newYCells, newXStep, newYStep);
            RecalculateBoundingBox(edsHeader, edsHeaderNew);

            reducedH5oinaFile.WriteEdsHeaderAndData(edsHeaderNew, liveTimeArray, realTimeArray, xArray, yArray, detectorNumber);

            var numChannels = edsHeader.NumberChannels ?? 0;
            // A single-pixel header copies the one processed spectrum. Otherwise, when the channel
            // count is known, the spectrum cube is reduced point by point.
            if (edsHeader.XCells * edsHeader.YCells == 1 && numChannels > 0)
            {
                // Single pixel, write /Processed Spectrum
                var data = new int[numChannels];
                if (originalH5oinaFile.ReadEdsSpectrum(ref data, detectorNumber))
                    reducedH5oinaFile.WriteEdsSpectrum(data, detectorNumber); // Write spectrum data to a new destination file
            }
            else if (numChannels > 0)
            {
                // Process the Data cube /EDS/Data/Spectrum
                ReduceEdsDataCubeDataset(numChannels, coordinates, detectorNumber);
            }

            // Copy EDS maps for each type present 
            foreach (EdsDataType edsDataType in Enum.GetValues(typeof(EdsDataType)))
            {
                // Maps are read at the selected coordinates directly from the source data path,
                // rather than through the file wrapper used by CopyEdsData.
                var peaks = EdsMap.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, edsDataPath, edsDataType, newDataCount, coordinates);
                if (peaks != null && peaks.Count > 0)
                    reducedH5oinaFile.WriteEdsMap(edsDataType, peaks, detectorNumber);
            }

            // The feature data is not per point, so it is copied unchanged.
            var edsFeature = originalH5oinaFile.ReadEdsFeature(detectorNumber);
            if (edsFeature != null)
                reducedH5oinaFile.WriteEdsFeature(edsFeature, detectorNumber);

            return true;
        }
        
        /// <summary>
        /// Copies the data-processing header fields that are present, then reduces the per-point
        /// phase, Euler, error, bands and angular deviation datasets. Pattern-matching results
        /// follow if that group exists.
        /// </summary>
        private void ReduceDataProcessing(ulong[] coordinates, ulong[] coordinatesEuler, int newXCells, int newYCells)
        {
            // Each optional header value is written only when the source has it.
            var isModified = originalH5oinaFile.ReadModifiedFromDataProcessingHeader();
            if (isModified.HasValue)
                reducedH5oinaFile.WriteModifiedToDataProcessingHeader(isModified.Value);

            if (originalH5oinaFile.ReadSampleDirectionLabelsFromHeader(out var xyLabels, out var zLabels))
                reducedH5oinaFile.WriteSampleDirectionLabelsToHeader(xyLabels, zLabels);

            // Specimen symmetry is copied only when the source has a value.
            var symmetry = originalH5oinaFile.ReadSpecimenSymmetryFromHeader();
            if (symmetry.HasValue)
                reducedH5oinaFile.WriteSpecimenSymmetryToHeader(symmetry.Value);

            // Header path
            var headerPath = "/" + originalH5oinaFile.CurrentAcquisitionIndex + originalH5oinaFile.GetDataProcessingGroupName() + "/Header";

            // Copy the specimen orientation data rotation vector (if present)
            if (EbsdHeader.ReadSpecimenOrientationEulerFromHeader(originalH5oinaFile.Hdf5FileId, headerPath, out var specimenOrientationEuler) &&
                specimenOrientationEuler is {Length: 3})
                reducedH5oinaFile.WriteSpecimenOrientationEulerToHeader(specimenOrientationEuler);

            // Copy the scanning rotation angle (if present)
            if (EbsdHeader.ReadScanningRotationAngleFromHeader(originalH5oinaFile.Hdf5FileId, headerPath, out var scanningRotationAngle))
                reducedH5oinaFile.WriteScanningRotationAngleToHeader(scanningRotationAngle);
            
            // The mask is not applied here, and the returned path and buffers are discarded.
            ReduceEbsdCommonDatasets(coordinates, coordinatesEuler, H5NORVOLORGroupType.DataProcessing, null,
                out _, out _, out _);

            // Pattern-matching results are reduced only when that group exists in the source.
            if (originalH5oinaFile.IsPatternMatchingGroupPresent())
                ReducePatternMatchingResultsDatasets(coordinates);
        }
        
        /// <summary>
        /// Reduces each pattern-matching result dataset to the selected points. A dataset that is
        /// missing or cannot be read is skipped without error.
        /// </summary>
        private void ReducePatternMatchingResultsDatasets(ulong[] coordinates)
        {
            // Reduce current PM results (if present)
            var datasetPath = "/" + originalH5oinaFile.CurrentAcquisitionIndex + "/Data Processing/Pattern Matching/Data";

            // Read consistency score, correlation score, refined angle error and refined euler datasets
            foreach (PatternMatchingDatasetName datasetName in Enum.GetValues(typeof(PatternMatchingDatasetName)))
            {
                // Each enum value's description supplies the dataset name read under the
                // pattern-matching data path.
                if (datasetName == PatternMatchingDatasetName.Inversion)
                {
                    // Read Inversion
                    var groupName = "/" + EnumConverter.GetDescriptionFromEnumValue(datasetName);
                    var byteData = new byte[coordinates.Length];
                    var hdf5Dataset = new HDF5Dataset(groupName, byteData);
                    if (hdf5Dataset.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, datasetPath, coordinates, out var dataRead))
                        reducedH5oinaFile.WritePatternMatchingResult(datasetName, byteData);
                }
                else if (datasetName == PatternMatchingDatasetName.Strain)
                {
                    // Read Strain
                    if (originalH5oinaFile.ReadPatternMatchingResult(PatternMatchingDatasetName.Strain, out float[,] floatData2D)
                        && floatData2D != null && floatData2D.GetLength(0) >= coordinates.Length)
                    {
                        // Strain is read whole and its rows are picked out. With coordinates 5 and
                        // 6 and a 12x6 source, the result is 2x6, with row 0 copied from source
                        // row 5.
                        var reducedData = new float[coordinates.Length, floatData2D.GetLength(1)];
                        for (var x = 0; x < coordinates.Length; ++x)
                            for (var y = 0; y < floatData2D.GetLength(1); ++y)
                            {
                                var coord = (int) coordinates[x];
                                reducedData[x, y] = floatData2D[coord, y];
                            }

                        reducedH5oinaFile.WritePatternMatchingResult(PatternMatchingDatasetName.Strain, reducedData);
                    }
                }
                else
                {
                    // Read Consistency Score / Correlation Scores / Refined Angle Error / Refined Euler 
                    var groupName = "/" + EnumConverter.GetDescriptionFromEnumValue(datasetName);
                    // All remaining result types are read as one float per selected point.
                    var floatData = new float[coordinates.Length];
                    var hdf5Dataset = new HDF5Dataset(groupName, floatData);
                    if (hdf5Dataset.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, datasetPath, coordinates, out var dataRead))
                        reducedH5oinaFile.WritePatternMatchingResult(datasetName, floatData);
                }
            }
        }

        /// <summary>
        /// Reads and writes the per-point datasets shared by the EBSD and data-processing groups.
        /// Phase and Euler are required, while error, bands and mean angular deviation are
        /// optional. Returns the source data path, and hands back the error, bands and angular
        /// deviation buffers, all sized to the selected point count.
        /// </summary>
        private string ReduceEbsdCommonDatasets(ulong[] coordinates, ulong[] coordinatesEuler, H5NORVOLORGroupType groupType,
            BitArray bits, out byte[] byteArray1, out byte[] byteArray2, out float[] floatArray)
        {
            var phases = originalH5oinaFile.ReadEbsdPhasesFromHeader(groupType);
            reducedH5oinaFile.WriteEbsdPhasesToHeader(groupType, phases);

            // The EBSD group uses "/EBSD". Otherwise the group name comes from the source file.
            var uniqueGroupName = groupType == H5NORVOLORGroupType.EBSD ? "/EBSD" : originalH5oinaFile.GetDataProcessingGroupName();
            var ebsdDataPath = "/" + originalH5oinaFile.CurrentAcquisitionIndex + uniqueGroupName + "/Data";
            // A missing data group throws, because Phase and Euler cannot be read without it.
            if (!HDF5Group.Exists(originalH5oinaFile.Hdf5FileId, ebsdDataPath))
                throw new H5NORVOLORException("No " + uniqueGroupName + " data to reduce");

            // Phase Data
            var newDataCount = coordinates.Length;
            // Phase holds one byte per selected point, read at the flat coordinates.
            var byteData = new byte[newDataCount];
            var byteData2 = new HDF5Dataset("/Phase", byteData);
            if (!byteData2.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out var dataRead))
                throw dataRead
                    ? new H5NORVOLORException(ebsdDataPath + byteData2.Name + " dataset could not be read")
                    : new H5NORVOLORException(ebsdDataPath + byteData2.Name + " mandatory dataset is not present");

            // Euler Data
            var floatData = new float[newDataCount, 3];
            // Euler is read into an n-by-3 array using the expanded pairs, so point 5 selects
            // (5,0), (5,1) and (5,2).
            byteData2 = new HDF5Dataset("/Euler", floatData);
            if (!byteData2.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinatesEuler, out dataRead))
                throw dataRead
                    ? new H5NORVOLORException(ebsdDataPath + byteData2.Name + " dataset could not be read")
                    : new H5NORVOLORException(ebsdDataPath + byteData2.Name + " mandatory dataset is not present");

            // Error, Bands and Mean Angular Deviation datasets are not mandatory but will likely always be present after EBSD processing
            byteArray1 = new byte[newDataCount];
            byteData2 = new HDF5Dataset("/Error", byteArray1);
            // Error and bands are read before anything is written so the mask can zero them along
            // with phase and Euler.
            var errorData = byteData2.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out var errorDataPresent);

            byteArray2 = new byte[newDataCount];
            byteData2 = new HDF5Dataset("/Bands", byteArray2);
            bool bandsData = byteData2.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out var bandsDataPresent);

            // The mask is applied only when its length matches the number of selected points.
            if (bits != null && bits.Length == newDataCount) 
                // If a point is removed from the original scan, set the phase, euler data, error and bands fields to zero (instead of removing them)
                UpdateArrays(floatData, byteData, byteArray1, byteArray2, bits);

            reducedH5oinaFile.WriteEbsdPhaseData(groupType, byteData);
            // Euler is written directly with a "Unit" attribute of "rad" instead of through the
            // file wrapper.
            byteData2 = new HDF5Dataset("/Euler", floatData);
            byteData2.AddAttribute("Unit", "rad");
            // The destination path uses the literal "/Data Processing", not the source's group
            // name.
            uniqueGroupName = groupType == H5NORVOLORGroupType.EBSD ? "/EBSD" : "/Data Processing";
            var eulerName = "/" + originalH5oinaFile.CurrentAcquisitionIndex + uniqueGroupName + "/Data";
            if (!byteData2.Create(reducedH5oinaFile.Hdf5FileId, eulerName))
                throw new H5NORVOLORException("Euler dataset was not successfully written to " + eulerName);
            
            // Write datasets after the Euler is in /Data Processing/Data (created above)
            if (errorData)
                reducedH5oinaFile.WriteEbsdError(groupType, byteArray1);
            else if (errorDataPresent)
                throw new H5NORVOLORException(ebsdDataPath + "/Error dataset is present but its data could not be read");

            if (bandsData)
                reducedH5oinaFile.WriteEbsdBands(groupType, byteArray2);
            else if (bandsDataPresent)
                throw new H5NORVOLORException(ebsdDataPath + "/Bands dataset is present but its data could not be read");
            
            // Mean angular deviation is read last. A missing dataset is skipped, while one that
            // exists but cannot be read throws.
            floatArray = new float[newDataCount];
            var floatData2 = new HDF5Dataset("/Mean Angular Deviation", floatArray);
            if (floatData2.ReadSelectedElements(originalH5oinaFile.Hdf5FileId, ebsdDataPath, coordinates, out dataRead))
                reducedH5oinaFile.WriteEbsdMeanAngularDeviation(groupType, floatArray);
            else if (dataRead)
                throw new H5NORVOLORException(ebsdDataPath + floatData2.Name + " dataset is present but its data could not be read");

            // ReduceEbsdData reads its remaining EBSD datasets from this same path.
            return ebsdDataPath;
        }

        /// <summary>
        /// Zeroes the Euler angles, phase, error and bands of every point whose bit is false,
        /// leaving the point in place. All arrays must have at least bits.Length entries.
        /// </summary>
        private static void UpdateArrays(float[,] eulerArray, byte[] phaseArray, byte[] errorArray, byte[] bandsArray, BitArray bits)
        {
            for (var i = 0; i < bits.Length; ++i)
                // If a point is removed from the original scan, set the phase, euler data, error and bands fields to zero (instead of removing them)
                if (!bits[i])
                {
                    eulerArray[i, 0] = 0.0f;
                    eulerArray[i, 1] = 0.0f;
                    eulerArray[i, 2] = 0.0f;
                    phaseArray[i] = 0;
                    errorArray[i] = 0;
                    bandsArray[i] = 0;
                }
        }
        
        /// <summary>
        /// Copies every layered image child group unchanged. A group whose header or data comes
        /// back null is skipped.
        /// </summary>
        private void CopyLayeredImages()
        {
            var groupPath = "/" + originalH5oinaFile.CurrentAcquisitionIndex + "/Layered Image";
            var layeredImageGroupNames = HDF5Group.GetGroupLinksNames(originalH5oinaFile.Hdf5FileId, groupPath);
            // An empty or unreadable list of child groups means there is nothing to copy.
            if (layeredImageGroupNames == null || layeredImageGroupNames.Count == 0) return;

            foreach (var imageGroupName in layeredImageGroupNames)
            {
                originalH5oinaFile.ReadLayeredImage(imageGroupName, out var header, out var data);
                if (header != null && data != null)
                    reducedH5oinaFile.WriteLayeredImage(imageGroupName, header, data);
            }
        }
        
        /// <summary>
        /// Copies the electron image header, the images of each type and the feature data
        /// unchanged. It throws if the Data subgroup is missing, even though the caller has already
        /// found the parent group.
        /// </summary>
        private void CopyElectronImages()
        {
            var groupPath = "/" + originalH5oinaFile.CurrentAcquisitionIndex + "/Electron Image/Data";
            if (!HDF5Group.Exists(originalH5oinaFile.Hdf5FileId, groupPath))
                throw new H5NORVOLORException("No Electron Image Data group");

            var electronImageHeader = originalH5oinaFile.ReadElectronImageHeader();
            // Images are read at the full size given by the header, never at the reduced
            // coordinates.
            var pixelCount = electronImageHeader.XCells * electronImageHeader.YCells;
            reducedH5oinaFile.WriteElectronImageHeader(electronImageHeader);

            // A single group object collects every image type through PopulateHDF5Group, and
            // Create is called under the destination's Electron Image path after each type is
            // added.
            var electronImagesGroup = new HDF5Group("/Data");
            foreach (ElectronImageType imageType in Enum.GetValues(typeof(ElectronImageType)))
            {
                var images = originalH5oinaFile.ReadElectronImages(imageType, pixelCount);
                if (images != null && images.Count > 0)
                {
                    var imagesGroup = ElectronImage.PopulateHDF5Group(ref electronImagesGroup, imageType, images);
                    if (!electronImagesGroup.Create(reducedH5oinaFile.Hdf5FileId,
                        "/" + reducedH5oinaFile.CurrentAcquisitionIndex + "/Electron Image"))
                        throw new H5NORVOLORException("Electron Image group " + imagesGroup.Name + " was not successfully written");
                }
            }

            // Feature data is copied only when the source has it.
            var feature = originalH5oinaFile.ReadElectronImageFeature();
            if (feature != null)
                reducedH5oinaFile.WriteElectronImageFeature(feature);
        }
        
        /// <summary>
        /// Computes the electron image's physical size as cells times step. For example, 1024 cells
        /// at 0.5 give 512.
        /// </summary>
        private void GetElectronImageWidthAndHeight(out float semImageWidthUm, out float semImageHeightUm)
        {
            var groupPath = "/" + originalH5oinaFile.CurrentAcquisitionIndex + "/Electron Image/Header";
            if (!HDF5Group.Exists(originalH5oinaFile.Hdf5FileId, groupPath))
                throw new H5NORVOLORException("No Electron Image Header group");

            Header.Read(originalH5oinaFile.Hdf5FileId, groupPath, out var xCells, out var yCells, out var xStepUm, out var yStepUm, out _);
            semImageWidthUm = xCells * xStepUm;
            semImageHeightUm = yCells * yStepUm;
        }

        /// <summary>
        /// Walks the grid row by row in steps of binningFactor and records the top-left index of
        /// each block. Partial blocks at the edges are kept, so the new size rounds up.
        /// </summary>
        private void GetCoordinatesForBinning(uint originalX, uint originalY, out int newX, out int newY, out ulong[] coordinates, out ulong[] coordinatesEuler)
        {
            var coordinatesList = new List<ulong>();
            var coordinatesEulerList = new List<ulong>();
            uint originalYCounter = 0;

            newY = 0;
            // The column counter is declared in the outer loop's initialiser and reset at the end
            // of each row, so every kept row starts again at column 0.
            for (uint originalXCounter = 0; originalYCounter < originalY; originalYCounter += binningFactor)
            {
                for (; originalXCounter < originalX; originalXCounter += binningFactor)
                {
                    // Flat row-major index. For a 5x4 grid with factor 2, rows 0 and 2 and columns
                    // 0, 2 and 4 give 0, 2, 4, 10, 12, 14.
                    var coordinate = originalYCounter * originalX + originalXCounter;
                    coordinatesList.Add(coordinate);
                    // Six values per point form three (point, angle column) pairs, used for the
                    // n-by-3 Euler read.
                    coordinatesEulerList.AddRange(new ulong[] { coordinate, 0, coordinate, 1, coordinate, 2 });
                }

                newY++;
                originalXCounter = 0;
            }

            // Each row adds the same number of points, so dividing by the row count gives the
            // width. In the example above, 6 divided by 2 gives 3.
            newX = coordinatesList.Count / newY;
            coordinates = coordinatesList.ToArray();
            coordinatesEuler = coordinatesEulerList.ToArray();
        }

        /// <summary>
        /// Lists the row-major indexes of the offset/width/height rectangle in the crop fields. For
        /// a 4-wide grid, an offset of (1,1) and a size of 2x2 give 5, 6, 9, 10, so the new grid is
        /// 2 by 2.
        /// </summary>
        private void GetCoordinatesForCropping(uint originalX, out int newX, out int newY, out ulong[] coordinates, out ulong[] coordinatesEuler)
        {
            var coordinatesList = new List<ulong>();
            var coordinatesEulerList = new List<ulong>();
            // The float offsets are cast to uint for indexing, while the loop limits compare
            // against offset plus size.
            var originalXCounter = (uint)offsetX;
            var originalYCounter = (uint)offsetY;

            newY = 0;
            for (; originalYCounter < offsetY + heightY; ++originalYCounter)
            {
                for (; originalXCounter < offsetX + widthX; ++originalXCounter)
                {
                    var coordinate = originalYCounter * originalX + originalXCounter;
                    coordinatesList.Add(coordinate);
                    coordinatesEulerList.AddRange(new ulong[]{coordinate, 0, coordinate, 1, coordinate, 2});
                }

                ++newY;
                originalXCounter = (uint)offsetX;
            }

            // Every row contributes widthX points, so this division returns widthX.
            newX = coordinatesList.Count / newY;
            coordinates = coordinatesList.ToArray();
            coordinatesEuler = coordinatesEulerList.ToArray();
        }

        /// <summary>
        /// Expands caller-supplied indexes into the same six-value Euler pattern the binning and
        /// cropping helpers build.
        /// </summary>
        private ulong[] GetCoordinatesEuler(ulong[] coordinates)
        {
            var coordinatesEulerList = new List<ulong>();
            foreach (var index in coordinates)
                coordinatesEulerList.AddRange(new[]{index, 0U, index, 1U, index, 2U});

            return coordinatesEulerList.ToArray();
        }

        /// <summary>
        /// In distortion mode the constructor's steps are used as given. Otherwise the old steps
        /// are multiplied by binningFactor, so 0.5 becomes 1.0 at a factor of 2, and cropping keeps
        /// the steps unchanged.
        /// </summary>
        private void GetNewXStepYStep(float oldXStep, float oldYStep, out float newXStep, out float newYStep)
        {
            newXStep = newStepAndOffsetDefined ? stepX : oldXStep * binningFactor;
            newYStep = newStepAndOffsetDefined ? stepY : oldYStep * binningFactor;
        }

        /// <summary>
        /// The flag chooses between scaling the source bounding box for binning and cropping, and
        /// rebuilding it from the new physical size for distortion correction.
        /// </summary>
        internal void RecalculateBoundingBox(Header originalHeader, Header reducedHeader)
        {
            /*  In NORVOLOR_V1.x and NORVOLOR_V2.0, the dimensionless relative size and relative offset define where to display the image relative
             *  to the bounding box (which has an estimated width-height aspect ratio of the original EBSD map). This should not require
             *  changing when processing NORVOLOR files since the original aspect ratio remains the same. However, as part of cropping,
             *  distortion corrections and datacube reduction, the 2D ROI size WxH (reduced map) will be smaller than the bounding box.
             *  Therefore, in addition to relocating the new dimensionless relative size and offset to new locations, the BoundingBoxSize
             *  measurement needs to adjust the actual measurements of width W and height H to be of the actual ROI size.
             * 
             *  In NORVOLOR_V3.0, the xyStepSize implementation is geared towards the actual pixel size (square or rectangular) and not the
             *  bounding box measurements. The BoundingBoxSize and relative offset and size measurements are defunct in NORVOLOR_V3.0 and are
             *  not recorded in the header.
             */

            if (!newStepAndOffsetDefined)
            {
                // If the source lacks any of the three arrays, the reduced header is left as
                // copied.
                if (originalHeader.BoundingBoxSize == null || originalHeader.RelativeOffset == null || originalHeader.RelativeSize == null) return;
                // The scale is reduced cells times factor over original cells. Binning 100 cells
                // to 50 at factor 2 keeps a width of 200, while cropping 100 cells to 40 turns 200
                // into 80.
                reducedHeader.BoundingBoxSize = new[]
                {
                    originalHeader.BoundingBoxSize[0] * reducedHeader.XCells * binningFactor / originalHeader.XCells,
                    originalHeader.BoundingBoxSize[1] * reducedHeader.YCells * binningFactor / originalHeader.YCells
                };
                // The offset moves by the crop offset in cells times the relative size per cell.
                // With an offset of 10, a relative size of 0.8 and 100 cells, it moves by 0.08. In
                // binning mode offsetX is 0, so nothing moves.
                reducedHeader.RelativeOffset = new[]
                {
                    originalHeader.RelativeOffset[0] + offsetX * originalHeader.RelativeSize[0] / originalHeader.XCells,
                    originalHeader.RelativeOffset[1] + offsetY * originalHeader.RelativeSize[1] / originalHeader.YCells
                };
                reducedHeader.RelativeSize = new[]
                {
                    originalHeader.RelativeSize[0] * reducedHeader.XCells * binningFactor / originalHeader.XCells,
                    originalHeader.RelativeSize[1] * reducedHeader.YCells * binningFactor / originalHeader.YCells
                };
                return;
            }

            /* Distortion correction scenario */
            var newWidth = reducedHeader.XCells * reducedHeader.XStep;
            // Physical extent of the reduced map. For example, 200 cells at a step of 0.5 give
            // 100.
            var newHeight = reducedHeader.YCells * reducedHeader.YStep;
            float newRelSizeX;
            float newRelSizeY;
            // Without the source bounding box data, the relative size is measured against the
            // electron image. If there is no electron image group either, the header is left
            // unchanged.
            if (originalHeader.BoundingBoxSize == null || originalHeader.RelativeOffset == null || originalHeader.RelativeSize == null)
            {
                // Get relative size compared to width - height (image size)
                if (!originalH5oinaFile.IsElectronImageGroupPresent()) return;
                GetElectronImageWidthAndHeight(out var semImageWidthUm, out var semImageHeightUm);
                
                // A zero image dimension gives a relative size of 0 instead of a division by zero.
                newRelSizeX = semImageWidthUm == 0 ? 0 : newWidth / semImageWidthUm;
                newRelSizeY = semImageHeightUm == 0 ? 0 : newHeight / semImageHeightUm;
            }
            else
            {
                // Rescales the relative size by the ratio of new width to the old box width. With
                // a width of 100, a relative size of 0.8 and a box width of 200, the result is
                // 0.4.
                newRelSizeX = originalHeader.BoundingBoxSize[0] == 0 ?
                    0 : newWidth * originalHeader.RelativeSize[0] / originalHeader.BoundingBoxSize[0];
                newRelSizeY = originalHeader.BoundingBoxSize[1] == 0 ?
                    0 : newHeight * originalHeader.RelativeSize[1] / originalHeader.BoundingBoxSize[1];
            }

            // In distortion mode the bounding box becomes the new physical size, and the offsets
            // from the constructor are stored as given.
            reducedHeader.BoundingBoxSize = new[] {newWidth, newHeight};
            reducedHeader.RelativeOffset = new[] {offsetX, offsetY};
            reducedHeader.RelativeSize = new[] {newRelSizeX, newRelSizeY};
        }
    }
}
