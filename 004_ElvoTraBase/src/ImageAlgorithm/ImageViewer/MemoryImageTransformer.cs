/*
 * Renders the part of a source Mat under a world-space ROI into a display-size image. Three ROI
 * corners are mapped world to model, an affine transform sends them to display corners, and
 * WarpAffine samples linearly with a black constant border. The temporary transform matrix is
 * disposed; the returned Mat belongs to the caller.
 */
using OpenCvSharp;
using System.Collections.Generic;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public static class MemoryImageTransformer
    {
        public static Mat CreateROIImage(MatAndTrans aSrc, ROI3PointsAndDisplaySize aROIAndDisplaySize)
        {
            using (var affineTrans = calculateTransformationMatrix(aROIAndDisplaySize, aSrc))
            {
                var dst = transformImage(aSrc.Mat, affineTrans, aROIAndDisplaySize.DisplaySize, new Scalar(0));
                return dst;
            }
        }

        private static Mat calculateTransformationMatrix(ROI3PointsAndDisplaySize aROIAndDisplaySize, MatAndTrans aMatAndTrans)
        {
            var roiTrafo = aROIAndDisplaySize.ROI;
            // Three points fix an affine map, so a rotated ROI is handled too.
            var ltsModel = aMatAndTrans.Trans.WorldToModel(roiTrafo.LT.X, roiTrafo.LT.Y, 0);
            var lbsModel = aMatAndTrans.Trans.WorldToModel(roiTrafo.LB.X, roiTrafo.LB.Y, 0);
            var rbsModel = aMatAndTrans.Trans.WorldToModel(roiTrafo.RB.X, roiTrafo.RB.Y, 0);

            DisplaySizePixel resolution = aROIAndDisplaySize.DisplaySize;

            List<Point2f> src = new List<Point2f>();
            // The half-pixel shift matches model coordinates, where pixel edges lie on integers
            // (GetExtents uses width and height as corners), to OpenCV's convention of pixel
            // centres on integers.
            src.Add(new Point2f((float)(ltsModel.X) - 0.5f, (float)(ltsModel.Y) - 0.5f));
            src.Add(new Point2f((float)(lbsModel.X) - 0.5f, (float)(lbsModel.Y) - 0.5f));
            src.Add(new Point2f((float)(rbsModel.X) - 0.5f, (float)(rbsModel.Y) - 0.5f));

            // LT goes to (0,0), LB to (0,H) and RB to (W,H), in the same order as the source
            // points.
            var dst = new List<Point2f> { new Point2f(0F, 0F), new Point2f(0F, (float)resolution.Height), new Point2f(resolution.Width, resolution.Height) };
            var transformationMatrix = Cv2.GetAffineTransform(src, dst);
            return transformationMatrix;
        }

        private static Mat transformImage(Mat srcImage, Mat transformationMatrix, DisplaySizePixel dstResolution, Scalar borderColor)
        {
            InterpolationFlags interpolationFlags = InterpolationFlags.Linear;
            var dstImage = new Mat();
            var dstSize = new Size(dstResolution.Width, dstResolution.Height);
            // Destination pixels that fall outside the source are filled with the border colour,
            // 0.
            Cv2.WarpAffine(srcImage, dstImage, transformationMatrix, dstSize, interpolationFlags, BorderTypes.Constant, borderColor);
            return dstImage;
        }
    }
}
