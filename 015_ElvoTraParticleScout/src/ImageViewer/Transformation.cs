using OpenCvSharp;

namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// Maps image pixels to display pixels; the inverse maps display pixels back to the image.
/// </summary>
public class Transformation
{
    public Transformation(Mat matrix)
    {
        TransformationMatrix = new TransformationMatrix(matrix);
        Mat inverse = new Mat();
        Cv2.InvertAffineTransform(matrix, inverse);
        TransformationMatrixInverse = new TransformationMatrix(inverse);
    }

    public TransformationMatrix TransformationMatrix { get; }
    public TransformationMatrix TransformationMatrixInverse { get; }
}
