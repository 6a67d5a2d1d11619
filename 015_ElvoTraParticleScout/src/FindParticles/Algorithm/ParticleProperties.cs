/*
 * Immutable record bundling one particle's contour, hull, box, Feret and shape measures in
 * OpenCvSharp point and rectangle types.
 */
using OpenCvSharp;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
    /// <summary>
    /// VisualCenterPoint is nullable, so readers must handle a particle without a centre.
    /// </summary>
    public record ParticleProperties(Point[] ContourPoints, double ContourArea, double Perimeter, Point[] ConvexHullPoints, double ConvexHullArea, double ConvexPerimeter, Rect BoundingBox, MinBoundingBoxParameter MinBoundingBox, FeretDiameters FeretDiameters, Point? VisualCenterPoint, double Eccentricity, double CircularEquivalentDiameter, double Circularity, double Convexity, double Solidity, double SphericalEquivalentVolume, bool IsEdgeParticle);
}
