/*
 * Orders positions top row first: a larger Y sorts earlier, and equal Y falls back to ascending X.
 */
using System.Collections.Generic;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public class RealPositionComparer : IComparer<RealPositionMicrons>
    {
        public int Compare(RealPositionMicrons pos1, RealPositionMicrons pos2)
        {
            // Example: (0,5) comes before (3,2) by Y, (1,5) comes before (4,5) by X, and identical
            // points return 0.
            if (pos1.Y < pos2.Y)
            {
                return 1;
            }

            if (pos1.Y > pos2.Y)
            {
                return -1;
            }

            if (pos1.X < pos2.X)
            {
                return -1;
            }

            if (pos1.X > pos2.X)
            {
                return 1;
            }

            return 0;
        }
    }
}
