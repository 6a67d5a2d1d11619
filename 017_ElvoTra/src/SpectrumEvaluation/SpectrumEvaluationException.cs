/*
 * Defines the exception that spectrum evaluation throws. It keeps a read-only copy of the spectrum
 * being evaluated and its integration time, so a caller can inspect the data that failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
namespace ElvoTra.SpectrumEvaluation
{
    [Serializable]
    public class SpectrumEvaluationException : Exception
    {
        public readonly IReadOnlyList<float> SpectrumToEvaluate;
        public readonly TimeSpan SpectrumIntegrationTime;

        public SpectrumEvaluationException(IEnumerable<float> spectrumToEvaluate, TimeSpan integrationTime, string message)
            : base(message)
        {
            SpectrumToEvaluate = spectrumToEvaluate.ToList().AsReadOnly();
            SpectrumIntegrationTime = integrationTime;
        }
    }
}
