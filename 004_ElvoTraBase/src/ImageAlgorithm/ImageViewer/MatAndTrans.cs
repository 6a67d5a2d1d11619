using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    /// <summary>
    /// An image with its transformation from pixel (model) to world coordinates. The record does
    /// not dispose the Mat.
    /// </summary>
    public record MatAndTrans(Mat Mat, ElvoTraViewPort3D Trans);
}
