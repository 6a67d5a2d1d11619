/*
 * Stores spectrum properties as a flag array plus a nullable table of signals, both filled in list
 * order.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;
using System.Linq;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("B27C9FE0-A17A-4B17-8A4E-035F62586E35")]
    class SpectrumPropertiesTable : ICreateObject<SpectrumProperties>
    {
        [ElvoTraSave("31A9DAAB-52ED-466F-90D4-450A1305ADA5")]
        public bool[] IsOversaturated;

        [ElvoTraSave("7B1F3FDC-82C6-483B-8507-17D18369DCED")]
        public SpectrumSignalTableNullable SpectrumSignal;

        public SpectrumPropertiesTable()
        {
        }

        public SpectrumPropertiesTable(List<SpectrumProperties> propertiesList)
        {
            IsOversaturated = (from x in propertiesList
                               select x.IsOversaturated).ToArray();
            SpectrumSignal = new SpectrumSignalTableNullable((from x in propertiesList
                                                              select x.SpectrumSignalOrNull).ToList());
        }

        public SpectrumProperties Get(int index)
        {
            // The flag is read at the given index, but the signal comes from GetNext. This keeps
            // the two aligned only when entries are read in order from the first one.
            return new SpectrumProperties(IsOversaturated[index], SpectrumSignal.GetNext());
        }
    }
}
