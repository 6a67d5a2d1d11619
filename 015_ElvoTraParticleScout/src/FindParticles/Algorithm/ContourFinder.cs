/*
 * Finds the outer boundary of each white region in a mask and returns those boundaries together
 * with OpenCV's hierarchy array.
 */
using OpenCvSharp;
using System.Linq;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
  public static class ContourFinder
  {
    public static ContoursHierarchyObject Calculate(ImageMask imageMask)
    {
      // External retrieval keeps only outermost contours, so holes inside a particle produce no
      // extra contour; ApproxNone keeps every boundary pixel rather than only the end points of
      // straight runs.
      imageMask.Value.FindContours(out var contours, out var hierarchyIndex, RetrievalModes.External, ContourApproximationModes.ApproxNone);
      
      return new ContoursHierarchyObject(contours.ToList(), hierarchyIndex);
    }
  }


  
}
