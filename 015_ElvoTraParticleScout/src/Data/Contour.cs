/*
 * Wraps a non-empty list of micron positions that outline a shape. The given list is stored as is,
 * and each read of ContourPoints returns a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.ParticleScout.Data
{
    public class Contour
    {
        private readonly List<RealPositionMicrons> contourPoints;

        public Contour(List<RealPositionMicrons> aContourPoints)
        {
            if (aContourPoints == null || !aContourPoints.Any())
            {
                // An empty list is rejected with the same exception type as a null one.
                throw new ArgumentNullException($"{nameof(aContourPoints)} is null or has no elements");
            }

            contourPoints = aContourPoints;
        }

        public List<RealPositionMicrons> ContourPoints => contourPoints.ToList();
    }
}
