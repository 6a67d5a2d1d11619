/*
 * Lets a list of spectrum properties that may contain nulls be saved through the nullable-table
 * base, with SpectrumPropertiesTable holding the values.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("2ECCF279-AEA8-4455-A072-E27143F1C8E4")]
    class SpectrumPropertiesTableNullable : NullableTableBase<SpectrumProperties, SpectrumPropertiesTable>
    {
        public SpectrumPropertiesTableNullable()
        {
        }

        public SpectrumPropertiesTableNullable(List<SpectrumProperties> list)
            : base(list)
        {
        }
    }
}
