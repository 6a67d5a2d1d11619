using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    /// <summary>
    /// TravelSalesMan selects the nearest-neighbour walk. Every other value keeps the input
    /// order.
    /// </summary>
    public static class StrategySelector
    {
        public static ISortedParticleList GetStrategy(IEnumerable<ParticleWithMeasurementPosition> particlesWithPositionList, SortListStrategy selector)
        {
            return selector == SortListStrategy.TravelSalesMan 
                ? (ISortedParticleList)new SortParticlesWithTSM(particlesWithPositionList) 
                : new DefaultSortStrategy(particlesWithPositionList);
        }
    }
}
