/*
 * Pairs an OpenCV matrix with a caption string as an immutable record.
 */
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm
{
    public record MatAndCaption(Mat Mat, string Caption);
}
