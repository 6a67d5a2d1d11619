/*
 * Produces a single-channel 8-bit mask of watershed regions from a colour image. The steps run in
 * a fixed order: size check; grey conversion, optionally inverted, with the background level
 * adjusted to match; sorting pixels by intensity and bucketing them; finding local maxima as
 * region seeds; flooding from those seeds; relabelling merged regions; and writing the mask. Each
 * step reads the results of the steps before it, and the same settings and cancellation token pass
 * through all of them.
 */
using System.Linq;
using OpenCvSharp;
using System.Threading;
using ElvoTra.Base.ImageAlgorithm.Watershed.Exceptions;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;
using ElvoTra.Base.ImageAlgorithm.Watershed.Models;

namespace ElvoTra.Base.ImageAlgorithm.Watershed
{
    public static class WatershedCalculator
    {
        public static Mat CalculateMask(Mat rgbImage, Mat exclusionMaskOrNull, WatershedSettings settings, CancellationToken ct, bool isInverted)
        {
            // Starts as all zero; pixels left without a region stay 0 because CreateMask only
            // writes labelled pixels.
            Mat mask = new Mat(new Size(rgbImage.Width, rgbImage.Height), MatType.CV_8UC1, Scalar.All(0));

            // Throws before any work if width times height exceeds int.MaxValue. The count sizes
            // every later array and loop.
            int numberOfPixels = ImageSizeGetter.GetNumberOfPixelAsIntOrThrow(rgbImage.Size());

            using (Mat grayImage = WatershedAlgorithm.CreateGrayImage(rgbImage, isInverted))
            {
                double noiseOffset = WatershedAlgorithm.InvertNoiseOffsetIfImageInverted(settings.BackgroundLevel, isInverted);
                // The adjusted level is written back into settings before any threshold is used,
                // so bucketing, the maxima search, the master test and the mask all read it.
                settings.SetBackgroundLevel(noiseOffset);

                IntensityImageWithSortedIndexes intensityImageWithSortedIndexes = WatershedAlgorithm.GetIntensitiesFromImageWithSortedIndexes(grayImage);

                IntensityBucketsWithMaxLength intensityBucketsWithMaxLength = IntensityBucketCreator.GetIntensityBucketsWithMaxLength(
                    intensityImageWithSortedIndexes,numberOfPixels, settings, ct);

                IntensityImage intensityImage = intensityImageWithSortedIndexes.GetIntensityImage();
                LocalMaximaIntensitiesWithIndexes localMaximaIntensitiesWithIndexes = getLocalMaximaIntensitiesWithIndexes(intensityImage, exclusionMaskOrNull, settings, ct);

                RegionIndexes regionIndexes = WatershedArrayInitializer.FillRegionArrayWithStartValues(localMaximaIntensitiesWithIndexes.LocalMaximaIndexes, numberOfPixels);
                NoiseOffsetWithMasterRegionFactor noiseOffsetWithMasterRegionFactor = new NoiseOffsetWithMasterRegionFactor(settings.BackgroundLevel, settings.MasterRegionFactor);
                // Flooding needs the buckets and the seed labels, and its result holds the final
                // label for each pixel, which CreateMask then filters.
                int[] newRegionIndexes = flood(intensityImage, exclusionMaskOrNull, noiseOffsetWithMasterRegionFactor, numberOfPixels, regionIndexes, localMaximaIntensitiesWithIndexes, intensityBucketsWithMaxLength, ct);

                MaskCreator.CreateMask(rgbImage.Size(), mask, newRegionIndexes, intensityImage.GetIntensities(), 
                    localMaximaIntensitiesWithIndexes.LocalMaximaIntensities, settings.BackgroundLevel, settings.LocalRegionFactor);
            }

            return mask;
        }

        /// <summary>
        /// Passes the background and detection levels and the optional exclusion mask to the maxima
        /// search, then builds the per-maximum arrays from the indexes it finds.
        /// </summary>
        private static LocalMaximaIntensitiesWithIndexes getLocalMaximaIntensitiesWithIndexes(IntensityImage intensityImage, Mat exclusionMaskOrNull, WatershedSettings settings, CancellationToken ct)
        {
            int[] localMaximaIndexes = WatershedAlgorithm.FindLocalMaximaIndexes(intensityImage.GetIntensities(), intensityImage.GetOriginalSize(), 
                settings.BackgroundLevel, settings.DetectionLevel, exclusionMaskOrNull, ct);
            return WatershedArrayInitializer.InitializeLocalMaximaDataArrays(localMaximaIndexes, intensityImage.GetIntensities());
        }

        private static int[] flood(IntensityImage intensityImage, Mat exclusionMaskOrNull, NoiseOffsetWithMasterRegionFactor settings, 
            int numberOfPixels, RegionIndexes regionIndexes, LocalMaximaIntensitiesWithIndexes localMaximaIntensitiesWithIndexes,
            IntensityBucketsWithMaxLength intensityBucketsWithMaxLength, CancellationToken ct)
        {
            // Taken before flooding. As an array reference, it reflects any in-place writes made
            // while flooding, and it feeds the lookup table built afterwards.
            int[] newRegionIndexes = regionIndexes.NewRegionIndexes;
            byte[] localMaximaIntensities = localMaximaIntensitiesWithIndexes.LocalMaximaIntensities;

            WatershedAlgorithm.Flood(regionIndexes, intensityImage, localMaximaIntensities, 
                settings, intensityBucketsWithMaxLength, exclusionMaskOrNull, ct);

            IndexesLookUpTable indexesLookUpTable = WatershedAlgorithm.CreateIndexesLookUpTables(localMaximaIntensities.Length, newRegionIndexes, localMaximaIntensities);

            // The returned label array is what CreateMask reads, and CreateMask also writes -1
            // into it for removed pixels.
            return WatershedAlgorithm.RelabelRegions(numberOfPixels, regionIndexes.CurrentRegionIndexes, indexesLookUpTable.LUNewRegionIndexes);
        }
    }
}
