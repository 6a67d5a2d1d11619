/*
 * Writes a stitching job to disk for later reassembly and removes such jobs again. Constructing
 * StitchingImagesToFile creates a new, uniquely named directory under the temp path and writes the
 * XML settings into it at once. AddImage and AddMask then store each tile as a PNG named by its
 * top-left pixel position. GetTransformationFileName returns the XML path that
 * ImageStitchingFromFile.LoadFromDirectory expects. BigStitchingImage deletes every temp directory
 * that carries the shared prefix.
 */
using System;
using System.IO;
using System.Linq;
using OpenCvSharp;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    public class StitchingImagesToFileException : Exception
    {
        public StitchingImagesToFileException(String message) :
            base(message)
        {
        }
    }

    public static class BigStitchingImage
    {
        public static void DeleteAllBigStitchingDirectories()
        {
            // Matches by prefix alone, so it removes the directory of any StitchingImagesToFile
            // instance, including one still being written; a failure on one directory is logged
            // and the loop moves on.
            foreach (var bigStitchingDirectory in Directory.GetDirectories(Path.GetTempPath(), StitchingImagesToFile.BigStitchingDirectoryPrefix + "*").ToList())
            {
                try
                {
                    Logger.Log("ElvoTraBigStitching delete temporary directory: " + bigStitchingDirectory, LogLevel.Status);
                    Directory.Delete(bigStitchingDirectory, true);
                }
                catch (Exception e)
                {
                    Logger.Log("ElvoTraBigStitching failed to delete temporary directory, Exception: " + e, LogLevel.Status);
                }
            }
        }
    }

    public class StitchingImagesToFile
    {
        /// <summary>
        /// Full path of this job's directory; it ends with a separator so file names can be
        /// appended directly.
        /// </summary>
        private readonly String directory;
        public static readonly string TransformationFileName = "ElvoTraBigStitching.xml";
        public static readonly string BigStitchingDirectoryPrefix = "ElvoTraBigStitching_";

        public StitchingImagesToFile(StitchingParameter stitchingParameter)
        {
            directory = getBigStitchingTempRandomDirectoryName();
            Directory.CreateDirectory(directory);
            saveSettingsToFile(stitchingParameter);
        }

        /// <summary>
        /// Draws random six-character suffixes until one names no existing directory. The counter
        /// throws on the tenth draw before that name is checked, so at most nine names are tried.
        /// </summary>
        private static String getBigStitchingTempRandomDirectoryName()
        {
            string tempDirectory;
            int i = 0;
            do
            {
                tempDirectory = Path.GetTempPath() + BigStitchingDirectoryPrefix + StringHelper.GetStrongRandomString(6) + Path.DirectorySeparatorChar;
                i++;
                if (i >= 10) throw new StitchingImagesToFileException("unable to find a random directory");
            } while (Directory.Exists(tempDirectory));

            return tempDirectory;
        }

        public void AddImage(Mat aPartImage, PixelIndex aLeftTopPixelPosition)
        {
            // "Image_X_Y.png" is the format that getPixelIndexFromImageFileName parses back, so X
            // must stay before Y.
            var imagePath = directory + "Image_" + aLeftTopPixelPosition.X + "_" + aLeftTopPixelPosition.Y + ".png";
            aPartImage.SaveImage(imagePath);
        }

        public void AddMask(MatMask aMask, PixelIndex aLeftTopPixelPosition)
        {
            var imagePath = directory + "Mask_" + aLeftTopPixelPosition.X + "_" + aLeftTopPixelPosition.Y + ".png";
            aMask.Mat.SaveImage(imagePath);
        }

        private void saveSettingsToFile(StitchingParameter aStitchingParameter)
        {
            StitchingImageParameterDTO dto = convertToDTO(aStitchingParameter);
            PersistenceXMLSaver.SaveConfigToXMLFile(directory + StitchingImagesToFile.TransformationFileName, dto);
        }

        private static StitchingImageParameterDTO convertToDTO(StitchingParameter aStitchingParameter)
        {
            // Pixel sizes go into the two size entries, while the transformation carries the
            // stitched image size in microns.
            var stitchingImageSizePix = aStitchingParameter.StitchingImageSize.SizeInPixel;
            var singleImageSizePix = aStitchingParameter.SingleImageSize.SizeInPixel;
            // LeftTop takes X and Y from TopLeft but Z from GlobalCenter.
            return new StitchingImageParameterDTO()
            {
                StitchingImageSize = new ImageSizePixelDTO()
                {
                    Width = stitchingImageSizePix.Width,
                    Height = stitchingImageSizePix.Height,
                },
                SingleImageSize = new ImageSizePixelDTO()
                {
                    Width = singleImageSizePix.Width,
                    Height = singleImageSizePix.Height,
                },
                Transformation = new TransformationDTO()
                {
                    Height = aStitchingParameter.StitchingImageSize.SizeInMicrons.Height,
                    Width = aStitchingParameter.StitchingImageSize.SizeInMicrons.Width,
                    Rotation = aStitchingParameter.RotationInRad,
                    LeftTop = new RealPositionDTO()
                    {
                        X = aStitchingParameter.TopLeft.X,
                        Y = aStitchingParameter.TopLeft.Y,
                        Z = aStitchingParameter.GlobalCenter.Z
                    }
                }
            };
        }

        private static void deleteAllFilesAndDirectories(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in di.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Returns the path to pass to ImageStitchingFromFile.LoadFromDirectory; its directory part
        /// is where the tiles are looked up.
        /// </summary>
        public String GetTransformationFileName()
        {
            return directory + StitchingImagesToFile.TransformationFileName;
        }
    }
}
