/*
 * Stores a list of signals as two parallel arrays of Raman and fluorescence values, and rebuilds
 * the signal at an index from both.
 */
using ElvoTra.Base.Persistence;
using System.Collections.Generic;
using ElvoTra.ParticleScout.Data;
using System.Linq;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("56CBDC5B-D6D9-4EFF-B81E-AA5724EFC55B")]
    class SpectrumSignalTable : ICreateObject<SpectrumSignal>
    {
        [ElvoTraSave("3CE9AC8D-C59B-42A7-A379-976BE81C815B")]
        public double[] RamanSignal;

        [ElvoTraSave("643C1DA1-CE49-452A-9340-05F3F0B5A874")]
        public double[] FluorescenceSignal;

        public SpectrumSignalTable()
        {
            // The loader fills both arrays; until then they stay null.
            this.RamanSignal = null;
            this.FluorescenceSignal = null;
        }

        public SpectrumSignalTable(List<SpectrumSignal> signalList)
        {
            FluorescenceSignal = (from x in signalList
                                  select x.FluorescenceSignal).ToArray();
            RamanSignal = (from x in signalList
                           select x.RamanSignal).ToArray();
        }

        public SpectrumSignal Get(int index)
        {
            // Both arrays are read at the same index, so they must have equal length.
            return new SpectrumSignal(RamanSignal[index], FluorescenceSignal[index]);
        }
    }
}
