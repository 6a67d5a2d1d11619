/*
 * Holds the grating step offset and the sine correction terms used by StepsToGratingAngleFunction.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.SpectrographMath
{
    public class UHTSRotationCorrectionParameters : FunctionParameters
    {
        public readonly double GratingStepOffset;
        public readonly IEnumerable<SineParameter> SineCorrections;
        public UHTSRotationCorrectionParameters(double gratingStepOffset, IEnumerable<SineParameter> sineCorrectionsOrNull)
        {
            this.GratingStepOffset = gratingStepOffset;
            // A null list becomes an empty one, so callers can enumerate without checking. A given
            // list is copied into a read-only wrapper.
            if (sineCorrectionsOrNull == null)
                this.SineCorrections = (IEnumerable<SineParameter>) new System.Collections.Generic.List<SineParameter>();
            else
                this.SineCorrections = sineCorrectionsOrNull.ToList<SineParameter>().AsReadOnly()  as IEnumerable<SineParameter>;
        }
    }
}
