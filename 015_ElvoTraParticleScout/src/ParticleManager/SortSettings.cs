/*
 * Immutable pair of a comparer and a reverse flag. SortSettingsVM.CurrentSettings creates it and
 * SortParticlesHelper.SortParticles consumes it.
 */
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class SortSettings
    {
        public SortSettings(bool aReverse, SortComparer aFilter)
        {
            Reverse = aReverse;
            Comparer = aFilter;
        }

        public bool Reverse { get; }

        public SortComparer Comparer { get; }
    }
}
