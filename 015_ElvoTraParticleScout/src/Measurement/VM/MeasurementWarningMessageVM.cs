/*
 * Holds one warning as three strings (a particle name, a component and the warning text), set once
 * by the constructor and exposed read-only.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    public class MeasurementWarningMessageVM : VMBase
    {
        public MeasurementWarningMessageVM(string aParticleName, string aComponent, string aWarning)
        {
            this.ParticleName = aParticleName;
            this.Component = aComponent;
            this.Warning = aWarning;
        }
        public string ParticleName { get; }
        public string Component { get; }
        public string Warning { get; }
    }
}
