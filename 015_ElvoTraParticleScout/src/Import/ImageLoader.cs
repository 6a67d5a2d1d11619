/*
 * Decodes an image file into an OpenCV Mat and keeps its colour channels. The file is opened with
 * read-write sharing, so files that other processes hold open can still be read. A zero-width or
 * zero-height result is reported as a format error.
 */
using OpenCvSharp;
using System.IO;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Import
{
    public static class ImageLoader
    {
        public static Mat LoadFromFile(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Mat mat = Mat.FromStream(file, ImreadModes.AnyColor);

                if (mat.Width == 0 || mat.Height == 0)
                {
                    throw new ElvoTraFileFormatException("File is not a valid image file");
                }
                return mat;
            }
        }
    }
}
