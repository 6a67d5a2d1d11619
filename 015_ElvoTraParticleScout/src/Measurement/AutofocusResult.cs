/*
 * Outcome of autofocus: finished, warning, or autofocus not used.
 */
namespace ElvoTra.ParticleScout.Measurement
{
    public enum AutofocusResult
    {
        Finished,
        Warning,
        NoAutofocusUsed
    }
}
