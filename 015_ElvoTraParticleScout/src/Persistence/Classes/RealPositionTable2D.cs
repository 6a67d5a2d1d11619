/*
 * Saves a list of position lists, such as one contour per particle, through the two-dimensional
 * table base, with RealPositionTable storing each row.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("C0CF462E-833C-4DE9-8B67-003DCA70CF83")]
    class RealPositionTable2D : Table2DBase<RealPositionMicrons, RealPositionTable>
    {
        public RealPositionTable2D()
        {
        }

        public RealPositionTable2D(List<List<RealPositionMicrons>> list2D)
            : base(list2D)
        {
        }
    }
}
