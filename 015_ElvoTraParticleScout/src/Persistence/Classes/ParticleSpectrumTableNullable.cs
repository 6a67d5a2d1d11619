/*
 * Wraps ParticleSpectrumTable in the nullable-table base, so a list of spectrum entries that may
 * contain nulls can be saved and then read back in order through GetNext.
 */
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("72D95774-332F-4FEB-8C9E-8A4217904471")]
    class ParticleSpectrumTableNullable : NullableTableBase<SpectrumAndMaterial, ParticleSpectrumTable>
    {
        public ParticleSpectrumTableNullable() { }

        public ParticleSpectrumTableNullable(System.Collections.Generic.List<SpectrumAndMaterial> particleSpectrumList)
            : base(particleSpectrumList)
        {
        }
    }
}
