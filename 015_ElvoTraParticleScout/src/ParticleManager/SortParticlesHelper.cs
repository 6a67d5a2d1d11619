/*
 * Returns a sorted copy of the particle list using the settings' comparer and reverses the whole
 * result when requested. The input list is not reordered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public static class SortParticlesHelper
    {
        public static List<Particle> SortParticles(List<Particle> aParticleList, SortSettings aSettings)
        {
            var sortedList = aParticleList.ToList();
            // List.Sort is not stable, so particles that compare equal may end up in any order.
            sortedList.Sort(aSettings.Comparer.Compare);

            if (aSettings.Reverse)
            {
                sortedList.Reverse();
            }
            return sortedList;
        }
    }
}
