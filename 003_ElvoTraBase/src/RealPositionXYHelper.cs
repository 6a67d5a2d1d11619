/*
 * Static vector math on RealPositionXY: adds two positions component by component and rotates a
 * position about the origin.
 */
using System;

namespace ElvoTra.Base
{
    public static class RealPositionXYHelper
    {
        public static RealPositionXY Add(RealPositionXY aPos1, RealPositionXY aPos2)
        {
            return new RealPositionXY(aPos1.X + aPos2.X, aPos1.Y + aPos2.Y);
        }

        public static RealPositionXY Rotate(RealPositionXY aPos, double aAngleRad)
        {
            double x = aPos.X;
            double y = aPos.Y;

            // A zero angle skips the trigonometry and returns the coordinates unchanged. Otherwise
            // the standard 2D rotation matrix is applied: for example, (1,0) rotated by π/2 gives
            // about (0,1).
            if (aAngleRad != 0)
            {
                double xRot = (x * Math.Cos(aAngleRad)) - (y * Math.Sin(aAngleRad));
                double yRot = (x * Math.Sin(aAngleRad)) + (y * Math.Cos(aAngleRad));

                x = xRot;
                y = yRot;
            }

            return new RealPositionXY(x, y);
        }
    }
}
