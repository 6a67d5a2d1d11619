/*
 * Renders the visible draw elements into a four-channel image the size of the display, mapping
 * real positions to pixels with an affine transform built from the displayed region's three
 * corners. Each added element's change event is forwarded as OnImageChanged so a viewer repaints,
 * and GetExtents returns the points of interest of the visible elements only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public class DrawElementImageProvider : IImageProvider
    {
        public event Action? OnImageChanged;
        private readonly List<DrawElementBase> elements = new();

        public void AddElement(DrawElementBase aElement)
        {
            // Every change of the element is raised as an image change of the whole provider.
            aElement.OnChanged += () => OnImageChanged?.Invoke();
            elements.Add(aElement);
        }

        public Task<Mat> CreateImage(ROI3PointsAndDisplaySize aROIAndDisplaySize)
        {
            var displaySize = aROIAndDisplaySize.DisplaySize;

            // All four 8-bit channels start at zero, so pixels no element touches stay zero in
            // every channel.
            var image = new Mat(new OpenCvSharp.Size(displaySize.Width, displaySize.Height), MatType.CV_8UC4, Scalar.All(0));
            var affineTrans = createAffineTrans(aROIAndDisplaySize, displaySize);

            // Visible elements are collected into a list first and then drawn in the order they
            // were added, so later elements paint over earlier ones.
            foreach (var element in elements.Where(x => x.IsVisible).ToList())
            {
                drawElement(element, image, affineTrans);
            }

            return Task.FromResult(image);
        }

        public IEnumerable<RealPositionXY> GetExtents() => elements.Where(x => x.IsVisible).SelectMany(x => x.POIs).ToList();

        private static AffineTransformator createAffineTrans(ROI3PointsAndDisplaySize aROIAndDisplaySize, DisplaySizePixel aDisplaySize)
        {
            var roi = aROIAndDisplaySize.ROI;

            // The region's left-top, left-bottom and right-bottom corners are paired with the
            // pixel corners (0,0), (0,H) and (W,H); e.g. LT (10,20), LB (10,120), RB (210,120) on
            // a 400x200 display scale both axes by 2, so (60,70) lands on pixel (100,100).
            var mes = new ThreePoints(new RealPositionXYZ(roi.LT.X, roi.LT.Y, 0), new RealPositionXYZ(roi.LB.X, roi.LB.Y, 0), new RealPositionXYZ(roi.RB.X, roi.RB.Y, 0));
            var pixels = new ThreePoints(new RealPositionXYZ(0, 0, 0), new RealPositionXYZ(0, aDisplaySize.Height, 0), new RealPositionXYZ(aDisplaySize.Width, aDisplaySize.Height, 0));

            return new AffineTransformator(new ThreePointPair(mes, pixels));
        }

        private static void drawElement(DrawElementBase aElement, Mat aMat, AffineTransformator aAffine)
        {
            // Only cross elements can be drawn; any other element type throws, which aborts the
            // whole image.
            if (aElement is DrawElementCross c)
                DrawElementCrossDrawer.DrawCrossElement(c, aMat, aAffine);
            else
                throw new Exception("DrawElement Type " + aElement.GetType().ToString() + " not implemented");
        }


    }
}
