/*
 * Persists images together with their placement. ImageWithCoordinatesTable keeps the OpenCV
 * matrices in one array and delegates placement to ImageCoordinatesTable, which stores width,
 * height and rotation arrays plus a position table of top-left corners. Get(i) on the outer table
 * calls Get(i) on the inner one, so both must have been built from the same list in the same
 * order. The nullable variant flags null images and passes the rest on.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("86A228CD-E219-4495-A78A-AD0739BE3D5E")]
    class ImageCoordinatesTable
    {
        public ImageCoordinatesTable()
        {
        }

        public ImageCoordinatesTable(List<ImageCoordinates> coordinatesList)
        {
            // Widths and heights are stored in microns and rotation in radians, as read from the
            // source properties; Get passes them back without conversion.
            Width = coordinatesList.Select(x => x.WidthInMicrons).ToArray();
            Height = coordinatesList.Select(x => x.HeightInMicrons).ToArray();
            Rotation = coordinatesList.Select(x => x.RotationInRad).ToArray();
            LeftTop = new RealPositionTable(coordinatesList.Select(x=>x.TopLeft).ToList());
        }

        [ElvoTraSave("12360EE5-B410-4933-8063-F5873BB60902")]
        public double[] Width;

        [ElvoTraSave("FBD45CA9-32A2-4A61-ABF3-B6E4EC803478")]
        public double[] Height;

        [ElvoTraSave("AC55890F-E961-43B4-A8D3-4FDB100C928E")]
        public double[] Rotation;

        [ElvoTraSave("118B7402-1F7A-45F3-8F0E-D3FFB1A85D16")]
        public RealPositionTable LeftTop;

        public ImageCoordinates Get(int i)
        {
            // The constructor argument order (width, height, top-left, rotation) differs from the
            // field declaration order, so keep it when editing.
            return new ImageCoordinates(Width[i], Height[i], LeftTop.Get(i), Rotation[i]);
        }
    }

    [ElvoTraSave("5E0E4D63-CA16-4FB1-A01D-AD98F08E2831")]
    class ImageWithCoordinatesTableNullable : NullableTableBase<RgbImageWithCoordinates, ImageWithCoordinatesTable>
    {
        public ImageWithCoordinatesTableNullable()
        {
        }

        public ImageWithCoordinatesTableNullable(List<RgbImageWithCoordinates> imageList) : base(imageList)
        {
        }
    }

    [ElvoTraSave("668C5BA3-768F-49FB-8F06-2998BC34F86C")]
    class ImageWithCoordinatesTable : ICreateObject<RgbImageWithCoordinates>
    {
        public ImageWithCoordinatesTable()
        {
        }

        public ImageWithCoordinatesTable(List<RgbImageWithCoordinates> imageList)
        {
            Image = imageList.Select(x => x.RgbMat).ToArray();
            Transformation = new ImageCoordinatesTable(imageList.Select(x => x.ImageCoordinates).ToList());
        }

        [ElvoTraSave("CBA502BD-EB6D-4823-B91A-D040FB6C6222")]
        public OpenCvSharp.Mat[] Image;

        [ElvoTraSave("38CC5538-F780-403D-BED0-2CF1CDF8035F")]
        public ImageCoordinatesTable Transformation;

        public RgbImageWithCoordinates Get(int i)
        {
            return new RgbImageWithCoordinates(Image[i], Transformation.Get(i));
        }
    }
}
