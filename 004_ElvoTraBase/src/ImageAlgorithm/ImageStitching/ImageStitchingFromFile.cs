/*
 * Rebuilds one stitched image from a directory of tile PNGs and the XML parameter file beside
 * them. LoadFromDirectory reads the stitched size and the tile size from the XML, then blends
 * every Image*.png into a colour canvas through WeightedStitchingImage. When Mask*.png files
 * exist, it assembles them into a full-size mask and paints every masked pixel of the canvas
 * white. Each tile's top-left position comes from its file name, so the names must follow the
 * format StitchingImagesToFile writes. Progress advances one step per image or mask file, and the
 * token is checked before each file is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm.MatHelper;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    public class ImageStitchingFromFile
    {
        /// <summary>
        /// Pairs a loaded tile with its top-left position; disposing it releases the tile's Mat.
        /// </summary>
        private class StitchingPartImage : IDisposable
        {
            public PixelIndex PixelIndex;
            public Mat Image;

            public StitchingPartImage(PixelIndex pixelIndex, Mat image)
            {
                PixelIndex = pixelIndex;
                Image = image;
            }

            public void Dispose()
            {
                Image.Dispose();
            }
        }

        public static LoadedImageWithCoordinates LoadFromDirectory(string aTransformationFileName, IProgress<IProgressReportPercentage> aProgress, CancellationToken ct)
        {
            string fileName = aTransformationFileName;
            string imgDirectory = Path.GetDirectoryName(aTransformationFileName);

            var stitchingImageParameterDTO = PersistenceXMLLoader.LoadConfigFromXmlFile<StitchingImageParameterDTO>(fileName);
            ImageSizePixel stitchingImageSize = new ImageSizePixel(stitchingImageParameterDTO.StitchingImageSize.Width, stitchingImageParameterDTO.StitchingImageSize.Height);
            ImageSizePixel singleImageSize = new ImageSizePixel(stitchingImageParameterDTO.SingleImageSize.Width, stitchingImageParameterDTO.SingleImageSize.Height);

            List<string> allImageFileNames = getAllImageFileNamesFromDirectory(imgDirectory);
            List<string> allMaskFileNames = getAllMaskFileNamesFromDirectory(imgDirectory);
            // One progress step per file of either kind, matching the AddToCurrentStep(1) calls in
            // both fill loops.
            ProgressReportSteps stepReporter = new ProgressReportSteps(allImageFileNames.Count() + allMaskFileNames.Count(), aProgress);
            stepReporter.Text = "Loading Images";

            Mat stitchingImage = fillStitchingImage(allImageFileNames, stitchingImageSize, singleImageSize, stepReporter, ct);
            Mat stitchingImageMask = null;
            if (allMaskFileNames.Any())
            {
                // Whitening runs after all tiles are blended, so it overrides any blended colour
                // under the mask.
                stitchingImageMask = fillMaskImage(allMaskFileNames, stitchingImageSize, stepReporter, ct);
                setAllMaskedPixelToWhite(stitchingImage, stitchingImageMask);
            }            

            LoadedImageCoordinates transformation = convertFromDTO(stitchingImageParameterDTO.Transformation);
            return new LoadedImageWithCoordinates(stitchingImage, transformation, stitchingImageMask);
        }
        
        private static void setAllMaskedPixelToWhite(Mat image, Mat mask)
        {
            image.SetTo(Scalar.White, mask);
        }

        private static Mat fillMaskImage(List<string> fileNames, ImageSizePixel maskSize, ProgressReportSteps stepReporter, CancellationToken ct)
        {
            // The canvas starts at 255, so areas that no mask tile covers count as masked; each
            // tile is inverted before it is copied in at the position taken from its file name.
            var stitchingImage = new MatMask(new Size(maskSize.Width, maskSize.Height), Scalar.White);
            for (int i = 0; i < fileNames.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                stepReporter.AddToCurrentStep(1);

                // Mask tiles are read as grayscale, so the assembled mask has one channel, which
                // is the form SetTo accepts as a mask.
                using (var image = loadStitchingPartImage(fileNames[i], false))
                {
                    using (Mat invertedImage = new Mat())
                    {
                        Cv2.BitwiseNot(image.Image, invertedImage);
                        MatCopy.CopyToImageOnPosition(invertedImage, stitchingImage.Mat, image.PixelIndex);
                    }
                }
            }

            return stitchingImage.Mat;
        }

        private static Mat fillStitchingImage(List<string> allImageFileNames, ImageSizePixel stitchingImageSize, ImageSizePixel singleImageSize, ProgressReportSteps stepReporter, CancellationToken ct)
        {
            using (var stitching = new WeightedStitchingImage(stitchingImageSize, singleImageSize))
            {
                for (int i = 0; i < allImageFileNames.Count; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    stepReporter.AddToCurrentStep(1);

                    using (var image = loadStitchingPartImage(allImageFileNames[i]))
                    {
                        stitching.AddImage(image.Image, image.PixelIndex);
                    }
                }

                // GetStitchingImageReference detaches the canvas from the blender, so disposing
                // the blender at the end of the using block leaves the returned Mat alive, and the
                // caller owns it.
                return stitching.GetStitchingImageReference();
            }            
        }

        private static LoadedImageCoordinates convertFromDTO(TransformationDTO dto)
        {
            return new LoadedImageCoordinates(dto.Width, dto.Height, dto.Rotation, new RealPositionXYZ(dto.LeftTop.X, dto.LeftTop.Y, dto.LeftTop.Z));
        }

        private static StitchingPartImage loadStitchingPartImage(string aImagePath, bool colorImage = true)
        {
            // Image tiles load as three-channel colour, which WeightedStitchingImage indexes as
            // Vec3b; mask tiles pass false.
            Mat image;
            if (colorImage)
                image = new Mat(aImagePath, ImreadModes.Color);
            else
                image = new Mat(aImagePath, ImreadModes.Grayscale);

            return new StitchingPartImage(getPixelIndexFromImageFileName(aImagePath), image);
        }

        /// <summary>
        /// Reads the position from the underscore-separated file name: "Image_120_40.png" gives X =
        /// 120, Y = 40. A name with fewer than three parts throws from the array index, and a
        /// non-numeric part throws from int.Parse.
        /// </summary>
        private static PixelIndex getPixelIndexFromImageFileName(string aImagePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(aImagePath);
            var strings = fileName.Split('_');
            int x = int.Parse(strings[1]);
            int y = int.Parse(strings[2]);
            return new PixelIndex(x, y);
        }

        private static bool doseFileExists(string aFileName)
        {
            return File.Exists(aFileName);
        }

        /// <summary>
        /// Only files matching "Image*.png" are tiles; the pattern leaves out the XML file and the
        /// mask files.
        /// </summary>
        private static List<string> getAllImageFileNamesFromDirectory(string aPath)
        {
            return Directory.GetFiles(aPath, "Image*.png").ToList();
        }

        private static List<string> getAllMaskFileNamesFromDirectory(string aPath)
        {
            return Directory.GetFiles(aPath, "Mask*.png").ToList();
        }
    }
}
