/*
 * Resolves a position in microns to a particle. A particle is picked when the point lies inside
 * its bounding box and then inside its contour polygon. If no particle passes both tests, the one
 * whose measurement position is nearest in X and Y is returned instead, so the result is null only
 * when no particle has a measurement position.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public static class FindParticleByContourHelper
    {
        public static Particle GetParticleOnPositionOrNull(RealPositionMicrons position, List<Particle> particleList)
        {
            // The cheap box test runs first, so the polygon test only runs on particles that pass
            // it.
            var particlesInBoundingBox = particleList
                .Where(p => isPointInsideBoundinBox(p, position));

            var particleOrNull = particlesInBoundingBox
                .Where(p => isPointInsidePolygonOfParticle(p, position))
                .FirstOrNull();

            if (particleOrNull != null)
                return particleOrNull;

            // The fallback searches the whole list, not just the bounding-box hits, and ignores
            // how far away the nearest particle is.
            return getParticleWithMinDistanceOrNull(position, particleList);
        }

        private static Particle getParticleWithMinDistanceOrNull(RealPositionMicrons obj, List<Particle> list)
        {
            Particle particleWithMinDistance = null;
            var minDistance = double.MaxValue;
            foreach (var particle in list)
            {
                var particleCenter = particle.GetMeasurementPositionOrNull();
                if (particleCenter != null)
                {
                    var distance = getDistanceXY(obj, particleCenter);

                    // Strict less-than keeps the earlier particle when distances are equal.
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        particleWithMinDistance = particle;
                    }
                }
            }

            return particleWithMinDistance;
        }
        private static bool isPointInsideBoundinBox(Particle aParticle, RealPositionMicrons aPosition)
        {
            var bb = aParticle.BoundingBox;
            if (bb == null)
                return false;

            var xLeft = bb.LeftTop.X;
            var xRight = bb.RightBottom.X;
            // The bottom edge comes from RightBottom.Y and the top from LeftTop.Y, so the test
            // expects LeftTop.Y to be the larger value; points on an edge count as inside.
            var yBottom = bb.RightBottom.Y;
            var yTop = bb.LeftTop.Y;

            if (aPosition.X >= xLeft &&
                aPosition.X <= xRight &&
                aPosition.Y >= yBottom &&
                aPosition.Y <= yTop)
            {
                return true;
            }

            return false;
        }

        private static bool isPointInsidePolygonOfParticle(Particle aParticle, RealPositionMicrons aPosition)
        {
            if (aParticle.Contour == null)
                return false;

            var polyX = aParticle.Contour.ContourPoints.Select(p => p.X).ToArray();
            var polyY = aParticle.Contour.ContourPoints.Select(p => p.Y).ToArray();

            return isPointInsidePolygon(polyX.Count(), polyX, polyY, aPosition.X, aPosition.Y);
        }

        private static bool isPointInsidePolygon(int nvert, double[] vertx, double[] verty, double testx, double testy)
        {
            int i, j;
            bool c = false;
            // Even-odd ray casting: each edge crossed by a horizontal ray to the right of the
            // point flips c. For the square (0,0),(10,0),(10,10),(0,10) and point (5,5), only the
            // edge at x=10 lies to the right, so c ends true. The division runs only when the
            // edge's ends straddle testy, so its two Y values never match. An empty contour
            // returns false.
            for (i = 0, j = nvert - 1; i < nvert; j = i++)
            {
                if (((verty[i] > testy) != (verty[j] > testy)) &&
                 (testx < (vertx[j] - vertx[i]) * (testy - verty[i]) / (verty[j] - verty[i]) + vertx[i]))
                {
                    c = !c;
                }
            }

            return c;
        }

        private static double getDistanceXY(RealPositionMicrons a, RealPositionMicrons b)
        {
            return System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
    }
}
