/*
 * Stores two counts, the number of iterations and the number of sub-iterations, both fixed when
 * the object is constructed.
 */
namespace ElvoTra.Base.GaussStack.DataObjects
{
    public class NumberOfIterationsAndSubIterations
    {
        public NumberOfIterationsAndSubIterations(int aNumberOfIterations, int aNumberOfSubIterations)
        {
            NumberOfIterations = aNumberOfIterations;
            NumberOfSubIterations = aNumberOfSubIterations;
        }

        public int NumberOfIterations { get; }
        public int NumberOfSubIterations { get; }
    }
}
