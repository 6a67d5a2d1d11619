/*
 * Tests the image algorithms on small synthetic images whose answers can be worked out by hand. It
 * covers watershed splitting of touching blobs and its pixel-count limit, CCD background removal
 * followed by spot finding, tiles written to a directory and loaded back, the shrunken preview
 * stitcher, and an affine map fixed by three point pairs. Every image is an OpenCV Mat built in
 * memory and disposed through using declarations.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.ImageAlgorithm.CCDImageProcessing;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;
using ElvoTra.Base.ImageAlgorithm.PreviewStitching;
using ElvoTra.Base.ImageAlgorithm.Watershed;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;
using ElvoTra.Base.ImageAlgorithm.Watershed.Exceptions;
using ElvoTra.Base.ImageAlgorithm.Watershed.Models;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class ImageAlgorithmTests
    {
        /// <summary>Two bright cones whose discs touch; the saddle between them is above the kept level.</summary>
        private static Mat twoTouchingDiscs()
        {
            // The image is 40 rows by 64 columns, one channel and black; the cones are drawn here
            // and converted to BGR at the end.
            var gray = new Mat(40, 64, MatType.CV_8UC1, Scalar.All(0));
            var indexer = gray.GetGenericIndexer<byte>();
            for (int y = 0; y < gray.Rows; y++)
                for (int x = 0; x < gray.Cols; x++)
                {
                    // d is the distance to the nearer centre, (20,20) or (44,20); the centres are
                    // 24 apart and the radius is 13, so the discs overlap.
                    double d = Math.Min(Math.Sqrt((x - 20) * (x - 20) + (y - 20) * (y - 20)), Math.Sqrt((x - 44) * (x - 44) + (y - 20) * (y - 20)));
                    // Brightness falls by 10 per pixel from 240 at a centre; midway at x = 32, d =
                    // 12 gives 120, the saddle between the cones.
                    if (d < 13)
                        indexer[y, x] = (byte)(240 - 10 * d);
                }
            var bgr = new Mat();
            Cv2.CvtColor(gray, bgr, ColorConversionCodes.GRAY2BGR);
            return bgr;
        }

        [Fact]
        public void Watershed_SplitsTwoTouchingDiscsIntoTwoRegions()
        {
            using var image = twoTouchingDiscs();
            using var mask = WatershedCalculator.CalculateMask(image, null, new WatershedSettings(aLocalRegionFactor: 0.3), CancellationToken.None, false);
            using var labels = new Mat();
            // 4-connectivity keeps pixels that touch only diagonally apart, so a thin dividing
            // line is enough to give two separate regions.
            int labelCount = Cv2.ConnectedComponents(mask, labels, PixelConnectivity.Connectivity4);
            Assert.Equal(3, labelCount); // background and two regions
            // At takes (row, column): both cone peaks must lie inside the mask.
            Assert.Equal(255, mask.At<byte>(20, 20));
            Assert.Equal(255, mask.At<byte>(20, 44));
        }

        [Fact]
        public void Watershed_RefusesMoreThanIntMaxPixels()
        {
            // 50000 × 50000 = 2.5 × 10^9 pixels, which is above int.MaxValue of 2147483647.
            Assert.Throws<ImageExceedsAllowedSizeException>(() => ImageSizeGetter.GetNumberOfPixelAsIntOrThrow(new Size(50000, 50000)));
        }

        [Fact]
        public void CCD_RemovesSlopedBackgroundAndFindsTheSpots()
        {
            // A float image 60 wide and 40 high, filled below with the plane 100 + 3x + 2y.
            using var image = new MatFloat(new Size(60, 40), Scalar.All(0));
            var indexer = image.GetIndexer();
            for (int y = 0; y < 40; y++)
                for (int x = 0; x < 60; x++)
                    indexer[y, x] = 100 + 3 * x + 2 * y;
            // Each spot is a 3×3 bump, +1000 at its centre and +800 on the eight pixels around it.
            foreach (var spot in new[] { new Point(15, 10), new Point(45, 30) })
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                        indexer[spot.Y + dy, spot.X + dx] += dx == 0 && dy == 0 ? 1000 : 800;

            using var corrected = CCDImageRollingCircleSubtraction.SubtractBackgroundWithRollingCircle(image, new RollingCircleSettings(), CancellationToken.None);
            // The indexer takes [y, x]: [25, 30] is far from both spots, and the plane alone was
            // 100 + 90 + 50 = 240 there.
            var c = corrected.GetIndexer();
            Assert.InRange(c[25, 30], -5f, 5f); // the slope is gone
            Assert.True(c[30, 45] > 500);       // the spot stays

            using var mask = CCDImageMaskCreator.CreateMask(corrected);
            // Sorted by X, so the spot at x = 15 comes first whatever order the finder returns.
            var points = PointFinder.FindPointsInImage(corrected, mask).OrderBy(p => p.Point.X).ToArray();
            Assert.Equal(2, points.Length);
            Assert.Equal(new Point(15, 10), points[0].Point);
            Assert.Equal(new Point(45, 30), points[1].Point);
        }

        [Fact]
        public void Stitching_WritesTilesAndReadsThemBack_AndPreviewShrinks()
        {
            // A 40×20 pixel, 400×200 µm stitch of two 20×20 tiles, which gives 10 µm per pixel.
            var parameter = new StitchingParameter
            {
                StitchingImageSize = new ImageSizePixelAndMicronsVM(new ImageSizePixel(40, 20), new ImageSizeMicrons(400, 200)),
                SingleImageSize = new ImageSizePixelAndMicronsVM(new ImageSizePixel(20, 20), new ImageSizeMicrons(200, 200)),
                RotationInRad = 0.25,
                TopLeft = new RealPositionXY(-100, 50),
                GlobalCenter = new RealPositionXYZ(100, -50, 7),
            };
            var toFile = new StitchingImagesToFile(parameter);
            using var red = new Mat(20, 20, MatType.CV_8UC3, new Scalar(0, 0, 255));
            using var blue = new Mat(20, 20, MatType.CV_8UC3, new Scalar(255, 0, 0));
            // The second tile starts at pixel column 20 and fills the right half.
            toFile.AddImage(red, new PixelIndex(0, 0));
            toFile.AddImage(blue, new PixelIndex(20, 0));
            // The transformation file already exists once the tiles are added; the loader below is
            // handed its path.
            string xmlFile = toFile.GetTransformationFileName();
            Assert.True(File.Exists(xmlFile));
            Assert.EndsWith(StitchingImagesToFile.TransformationFileName, xmlFile);

            var loaded = ImageStitchingFromFile.LoadFromDirectory(xmlFile, null, CancellationToken.None);
            // The loaded image is held in memory, so the directory can be removed before the
            // checks.
            Directory.Delete(Path.GetDirectoryName(xmlFile), true);
            Assert.Equal(new Size(40, 20), loaded.Image.Size());
            // Red is (0,0,255) in BGR; row 10, column 5 lies in the left tile and column 35 in the
            // right tile.
            Assert.Equal(new Vec3b(0, 0, 255), loaded.Image.At<Vec3b>(10, 5));
            Assert.Equal(new Vec3b(255, 0, 0), loaded.Image.At<Vec3b>(10, 35));
            // The loaded position takes X and Y from TopLeft but Z from GlobalCenter.
            Assert.Equal(new LoadedImageCoordinates(400, 200, 0.25, new RealPositionXYZ(-100, 50, 7)), loaded.Coordinates);

            // For this 40×20 stitch, with 200 as the second argument, the preview comes out at
            // half size, 20×10.
            using var preview = new PreviewStitcher(new ImageSizePixel(40, 20), 200);
            preview.AddImage(new RgbImage(red), new PixelIndex(0, 0));
            preview.AddImage(new RgbImage(blue), new PixelIndex(20, 0));
            using var previewImage = preview.GetPreviewImage();
            Assert.Equal(new Size(20, 10), previewImage.Image.Size());
            // Column 15 of the 20-column preview lies in its right half, which is the blue tile.
            Assert.Equal(new Vec3b(255, 0, 0), previewImage.Image.At<Vec3b>(5, 15));
        }

        [Fact]
        public void AffineTransformator_MapsThreePointPairs()
        {
            // The source points are the origin and the unit X and Y vectors, so X maps to (0,2,0)
            // and Y maps to (-2,0,0) around the target origin (10,20,5).
            var source = new ThreePoints(new RealPositionXYZ(0, 0, 0), new RealPositionXYZ(1, 0, 0), new RealPositionXYZ(0, 1, 0));
            var target = new ThreePoints(new RealPositionXYZ(10, 20, 5), new RealPositionXYZ(10, 22, 5), new RealPositionXYZ(8, 20, 5));
            var transformator = new AffineTransformator(new ThreePointPair(source, target));

            // (1,1) goes to (10 - 2, 20 + 2, 5) = (8, 22, 5); the Z of the targets carries over.
            var p = transformator.Transform(new RealPositionXY(1, 1));
            Assert.Equal(8, p.X, 6);
            Assert.Equal(22, p.Y, 6);
            Assert.Equal(5, p.Z, 6);
        }
    }
}
