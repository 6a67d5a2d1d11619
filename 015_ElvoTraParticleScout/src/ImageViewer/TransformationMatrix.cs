using OpenCvSharp;

namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// A 2x3 affine matrix of doubles, as OpenCV WarpAffine takes it.
/// </summary>
public class TransformationMatrix
{
    public TransformationMatrix(Mat matrix)
    {
        Matrix = matrix;
    }

    public Mat Matrix { get; }
}
