/*
 * Holds one overlap outcome: a transformation, overlap width, value count and data arrays.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Record equality compares Data and ReferenceData by reference, not element by element.
    /// </summary>
    public record OverlapResult(LinearStepsTransformation  Transformation, double  OverlapWavenumbers, int  NumValues, List<float[]>  Data, float [] ReferenceData)
    {
    }
}
