/*
 * Holds a list of filter weights with a separate filter size; both are set once in the constructor
 * and exposed read-only.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.GaussStack.DataObjects
{
    public class GaussStackFilter
    {
        public GaussStackFilter(List<float> aFilterValues, int aFilterSize)
        {
            FilterValues = aFilterValues;
            FilterSize = aFilterSize;
        }

        public List<float> FilterValues { get; }
        public int FilterSize { get; }
    }
}
