/*
 * Bundles a contour list with its OpenCV hierarchy array; the hierarchy entries refer to contours
 * by their position in the list.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
  public class ContoursHierarchyObject
  {
    public List<Point[]> Contours { get; }
    public HierarchyIndex[] HierarchyIndex { get; }

    public ContoursHierarchyObject(List<Point[]> aContours, HierarchyIndex[] aHierarchyIndex)
    {
      // The list and array are stored as passed in, so callers share them.
      this.Contours = aContours;
      this.HierarchyIndex = aHierarchyIndex;
    }
  }
}
