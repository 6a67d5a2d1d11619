/*
 * Lets a list of signals that may contain nulls be saved through the nullable-table base, with
 * SpectrumSignalTable holding the values.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("5C91C765-308C-4802-807E-8A2BC0C86523")]
    class SpectrumSignalTableNullable : NullableTableBase<SpectrumSignal, SpectrumSignalTable>
    {
        public SpectrumSignalTableNullable()
        {
        }

        public SpectrumSignalTableNullable(List<SpectrumSignal> list)
            : base(list)
        {
        }
    }
}
