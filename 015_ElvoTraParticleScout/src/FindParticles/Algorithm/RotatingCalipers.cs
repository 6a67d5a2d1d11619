/*
 * Finds the smallest and largest widths of a convex polygon, in input pixel units, by rotating
 * four calipers around it. Calipers at the bottom, right, top and left extreme vertices stay at
 * right angles to each other. Each step turns them by the smallest angle that lays one on its next
 * hull edge, advances that caliper along the edge and records the width to the opposite caliper.
 * All working state sits in instance fields, so the public entry builds a fresh instance per call
 * and runs setup, winding check, caliper placement and the n-step sweep in that order.
 */
using System;
using System.Linq;
using OpenCvSharp;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
    /// <summary>
    /// RotatingCalipers returns one only when both values are positive.
    /// </summary>
    public struct FeretDiameters
    {
        public double MinFeret { get; }
        public double MaxFeret { get; }

        public FeretDiameters(double minFeret, double maxFeret)
        {
            MinFeret = minFeret;
            MaxFeret = maxFeret;
        }
    }

    public class RotatingCalipers
    {
        /// <summary>
        /// Extreme coordinates seen while scanning for the starting caliper vertices.
        /// </summary>
        private class Calipers
        {
            public float LeftX;
            public float RightX;
            public float TopY;
            public float BottomY;
        }

        private class CalipersIndices
        {
            public int Left;
            public int Bottom;
            public int Right;
            public int Top;
        }

        /// <summary>
        /// Orientation is +1 or -1 for the hull's winding, 0 until found; (A, B) is the unit
        /// direction of the bottom caliper, and the other three are quarter turns of it.
        /// </summary>
        private class Base
        {
            public float Orientation;
            public float A;
            public float B;
        }

        private readonly Base rotatingCalipersBase = new Base();
        private readonly CalipersIndices calipersIndices = new CalipersIndices();
        
        /// <summary>
        /// n is the vertex count; vect[i] is the edge from vertex i to i+1, wrapping at the end,
        /// and inverseVectLength[i] its reciprocal length, infinite for a repeated consecutive
        /// point.
        /// </summary>
        private int n;
        private Point2f[] vect = new Point2f[0];
        private float[] inverseVectLength = new float[0];
        private double dx;
        private double dy;
        /// <summary>
        /// Current vertex index of the bottom, right, top and left caliper, in that order; -1 until
        /// placed.
        /// </summary>
        private int[] sequence = new int[0];
        private double minFeret;
        private double maxFeret;
     
        private RotatingCalipers() { }

        public static FeretDiameters? CalculateFeretDiameters(Point[] convexHullPoints)
        {
            var calculator = new RotatingCalipers();
            return calculator.calcFeretDiameter(convexHullPoints);
        }

        private FeretDiameters? calcFeretDiameter(Point[] points)
        {
            // Empty input throws and one point gives null; two points are always collinear and get
            // null from the winding check.
            if (points.Length == 0)
                throw new ArgumentException("points must not be empty");

            if (points.Length == 1)
                return null;

            initializeValues(points);

            // Zero means every pair of consecutive edges is collinear, so there is no width to
            // measure.
            if (findConvexHullOrientation() == 0)
                return null;

            initializeCalipersPosition();
            findFerretDiameters(points);

            if (minFeret <= 0 || maxFeret <= 0)
                return null;

            return new FeretDiameters(minFeret, maxFeret);
        }

        private void initializeValues(Point[] convexHullPoints)
        {
            n = convexHullPoints.Count();

            maxFeret = 0;
            minFeret = double.MaxValue;

            inverseVectLength = new float[n];
            vect = new Point2f[n];

            calipersIndices.Left = calipersIndices.Bottom = calipersIndices.Right = calipersIndices.Top = 0;

            sequence = new[] { -1, -1, -1, -1 };

            rotatingCalipersBase.Orientation = 0;
            rotatingCalipersBase.B = 0;
            
            initializeCalipers(convexHullPoints);
        }

        private void initializeCalipers(Point[] convexHullPoints)
        {
            var prevPt = convexHullPoints[0];

            var calipers = new Calipers();
            calipers.LeftX = calipers.RightX = prevPt.X;
            calipers.TopY = calipers.BottomY = prevPt.Y;
            // prevPt is vertex i on each pass; strict comparisons keep the first index on ties,
            // and top means the largest Y.
            for (var i = 0; i < n; i++)
            {
                if (prevPt.X < calipers.LeftX)
                {
                    calipers.LeftX = prevPt.X;
                    calipersIndices.Left = i;
                }

                if (prevPt.X > calipers.RightX)
                {
                    calipers.RightX = prevPt.X;
                    calipersIndices.Right = i;
                }

                if (prevPt.Y > calipers.TopY)
                {
                    calipers.TopY = prevPt.Y;
                    calipersIndices.Top = i;
                }

                if (prevPt.Y < calipers.BottomY)
                {
                    calipers.BottomY = prevPt.Y;
                    calipersIndices.Bottom = i;
                }

                var pt = convexHullPoints[(i + 1) % n];

                dx = pt.X - prevPt.X;
                dy = pt.Y - prevPt.Y;

                vect[i].X = (float)dx;
                vect[i].Y = (float)dy;

                inverseVectLength[i] = (float)(1 / Math.Sqrt(dx * dx + dy * dy));
                prevPt = pt;
            }
        }

        private float findConvexHullOrientation()
        {
            // Starting from the last edge checks the corner at vertex 0 first; the first non-zero
            // cross product fixes the winding, e.g. edges (1,0) then (0,1) give 1, so +1.
            double dxPrev = vect[n - 1].X;
            double dyPrev = vect[n - 1].Y;

            for (var i = 0; i < n; i++)
            {
                double dx = vect[i].X;
                double dy = vect[i].Y;

                var orientation = dxPrev * dy - dyPrev * dx;
                if (orientation != 0)
                {
                    rotatingCalipersBase.Orientation = (orientation > 0) ? 1 : -1;
                    break;
                }

                dxPrev = dx;
                dyPrev = dy;
            }

            // The bottom caliper starts along the x-axis, (1,0) or (-1,0) by winding, with B
            // already zeroed.
            rotatingCalipersBase.A = rotatingCalipersBase.Orientation;
            return rotatingCalipersBase.Orientation;
        }

        private void initializeCalipersPosition()
        {
            sequence[0] = calipersIndices.Bottom;
            sequence[1] = calipersIndices.Right;
            sequence[2] = calipersIndices.Top;
            sequence[3] = calipersIndices.Left;
        }

        private void findFerretDiameters(Point[] convexHullPoints)
        {
            for (var i = 0; i < n; i++)
            {
                var dotProduct = computeDotProduct();

                // Each dot product times the reciprocal edge length is the cosine of the angle
                // between a caliper and its next edge, so the largest cosine is the smallest turn;
                // ties keep the lowest caliper index.
                var mainElemDotProduct = dotProduct[0] * inverseVectLength[sequence[0]];
                var mainElement = 0;

                for (var j = 1; j < 4; j++)
                {
                    var dotProd = dotProduct[j] * inverseVectLength[sequence[j]];
                    if (dotProd > mainElemDotProduct)
                    {
                        mainElement = j;
                        mainElemDotProduct = dotProd;
                    }
                }

                rotateCalipers(mainElement);

                // Moves the chosen caliper to the far end of the edge it now lies on, wrapping
                // from n-1 to 0, before the width is taken.
                sequence[mainElement]++;
                sequence[mainElement] = sequence[mainElement] == n ? 0 : sequence[mainElement];

                findMinMaxDiameters(convexHullPoints, mainElement);
            }
        }

        private void findMinMaxDiameters(Point[] convexHullPoints, int mainElement)
        {
            // XOR with 2 pairs bottom with top and right with left.
            var followingElement = mainElement ^ 2;
            var dx = convexHullPoints[sequence[followingElement]].X - convexHullPoints[sequence[mainElement]].X;
            var dy = convexHullPoints[sequence[followingElement]].Y - convexHullPoints[sequence[mainElement]].Y;

            float feretDiameter;

            // Left and right calipers are perpendicular to the base, so their gap is measured
            // along (A, B), and bottom-top gaps along (-B, A); e.g. base (1,0), bottom vertex
            // (0,0) and top vertex (3,5) give 5.
            if ((mainElement & 1) != 0)
                feretDiameter = Math.Abs(dx * rotatingCalipersBase.A + dy * rotatingCalipersBase.B);
            else
                feretDiameter = Math.Abs(dx * -rotatingCalipersBase.B + dy * rotatingCalipersBase.A);
            
            if (feretDiameter > maxFeret)
                maxFeret = feretDiameter;

            if (feretDiameter < minFeret)
                minFeret = feretDiameter;
        }

        /// <summary>
        /// The four caliper directions are the base turned by 0, 90, 180 and 270 degrees: (A,B),
        /// (-B,A), (-A,-B) and (B,-A).
        /// </summary>
        private float[] computeDotProduct() => new[]
        {
            rotatingCalipersBase.A * vect[sequence[0]].X + rotatingCalipersBase.B * vect[sequence[0]].Y,
            -rotatingCalipersBase.B * vect[sequence[1]].X + rotatingCalipersBase.A * vect[sequence[1]].Y,
            -rotatingCalipersBase.A * vect[sequence[2]].X - rotatingCalipersBase.B * vect[sequence[2]].Y,
            rotatingCalipersBase.B * vect[sequence[3]].X - rotatingCalipersBase.A * vect[sequence[3]].Y
        };

        /// <summary>
        /// Sets the base so the chosen caliper points along edge i; e.g. for the right caliper the
        /// base becomes (edgeY, -edgeX), whose quarter turn (-B, A) gives the edge direction back.
        /// </summary>
        private void rotateCalipers(int mainElement)
        {
            var i = sequence[mainElement];
            var baseA = vect[i].X * inverseVectLength[i];
            var baseB = vect[i].Y * inverseVectLength[i];
            switch (mainElement)
            {
                case 0:
                    rotatingCalipersBase.A = baseA;
                    rotatingCalipersBase.B = baseB;
                    break;
                case 1:
                    rotatingCalipersBase.A = baseB;
                    rotatingCalipersBase.B = -baseA;
                    break;
                case 2:
                    rotatingCalipersBase.A = -baseA;
                    rotatingCalipersBase.B = -baseB;
                    break;
                case 3:
                    rotatingCalipersBase.A = -baseB;
                    rotatingCalipersBase.B = baseA;
                    break;
            }
        }
    }
}
