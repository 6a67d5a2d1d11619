/*
 * Stores a list of positions as three parallel coordinate arrays, one per axis, filled in list
 * order. Get rebuilds the position at an index from the three values at that index.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;
using System.Linq;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("26FE9D90-B5EF-4471-81EE-FDD8709390B7")]
    class RealPositionTable : ICreateObject<RealPositionMicrons>
    {
        [ElvoTraSave("B1E8B613-AE81-4B99-A06B-4D5BE4944A70")]
        public double[] X;

        [ElvoTraSave("595D42C9-A1DF-47CB-BFCF-245358B3CF73")]
        public double[] Y;

        [ElvoTraSave("D06C4390-AAF1-4483-924F-E04759FBAFD2")]
        public double[] Z;

        public RealPositionTable()
        {
        }

        public RealPositionTable(List<RealPositionMicrons> realPositionList)
        {
            X = (from x in realPositionList
                 select x.X).ToArray();
            Y = (from x in realPositionList
                 select x.Y).ToArray();
            Z = (from x in realPositionList
                 select x.Z).ToArray();
        }

        public RealPositionMicrons Get(int index)
        {
            // All three arrays are read at the same index, so they must have equal length; an
            // index past the end throws IndexOutOfRangeException.
            return new RealPositionMicrons(X[index], Y[index], Z[index]);
        }
    }
}
