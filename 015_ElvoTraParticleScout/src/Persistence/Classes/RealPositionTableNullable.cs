/*
 * Lets a list of positions that may contain nulls be saved through the nullable-table base, with
 * RealPositionTable holding the values and GetNext reading them back.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{

    [ElvoTraSave("4E5A1B89-76FE-494B-AE9B-8E483B9C55DC")]
    class RealPositionTableNullable : NullableTableBase<RealPositionMicrons, RealPositionTable>
    {
        public RealPositionTableNullable()
        {
        }

        public RealPositionTableNullable(List<RealPositionMicrons> realPositionList)
            : base(realPositionList)
        {
        }
    }
}
