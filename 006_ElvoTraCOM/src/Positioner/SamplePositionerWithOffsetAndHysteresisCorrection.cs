/*
 * Wraps another positioner so that every MoveTo applies the current offset and hysteresis
 * settings, while position queries and locking pass straight through. GetCurrentPosition therefore
 * reports the wrapped positioner's raw position, which includes the offset.
 */
namespace ElvoTra.COM.Positioner
{
    using System.Threading;
    using System.Threading.Tasks;

    public class SamplePositionerWithOffsetAndHysteresisCorrection : ISamplePositioner
    {
        private readonly ISamplePositioner samplePositioner;
        private OffsetAndHysteresisSettings settings;

        public SamplePositionerWithOffsetAndHysteresisCorrection(ISamplePositioner aSamplePositioner)
        {
            samplePositioner = aSamplePositioner;
            settings = new OffsetAndHysteresisSettings();
        }

        public void SetOffsetAndHysteresisCorrectionParameter(OffsetAndHysteresisSettings aSettings)
        {
            settings = aSettings;
        }

        SamplePositionerPosition ISamplePositioner.GetCurrentPosition()
        {
            return samplePositioner.GetCurrentPosition();
        }

        bool ISamplePositioner.Lock()
        {
            return samplePositioner.Lock();
        }

        void ISamplePositioner.Unlock()
        {
            samplePositioner.Unlock();
        }

        Task ISamplePositioner.MoveTo(SamplePositionerPosition position, CancellationToken ct)
        {
            // Reads the settings field at call time, so replaced settings take effect with the
            // next move.
            return SamplePositionerOffsetAndHysteresisCorrectionBehavior.MoveTo(samplePositioner, position, settings, ct);
        }
    }
}
