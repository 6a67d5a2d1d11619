/*
 * Declares an image source that renders a Mat asynchronously for a region and display size,
 * reports its extents, and signals changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public interface IImageProvider
    {
        Task<Mat> CreateImage(ROI3PointsAndDisplaySize aROIAndDisplaySize);

        IEnumerable<RealPositionXY> GetExtents();

        event Action OnImageChanged;
    }
	public interface IImageProviderWithTrans : IImageProvider
	{
		ElvoTraViewPort3D GetTrans();
	}
}
