/*
 * Immutable pairing of an OpenCvSharp Mat with its image coordinates; the constructor throws
 * ArgumentNullException for either null, so both properties are always set.
 */
using OpenCvSharp;
using System;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public class ImageWithCoordinates
    {
        public Mat Image { get; }
        public ImageCoordinates ImageCoordinates { get; }

        public ImageWithCoordinates(Mat aImage, ImageCoordinates aImageCoordinates)
        {
            Image = aImage ?? throw new ArgumentNullException(nameof(aImage));
            ImageCoordinates = aImageCoordinates ?? throw new ArgumentNullException(nameof(aImageCoordinates));
        }
    }
}
