/*
 * Moves a positioner to a requested position shifted by an optional offset. When hysteresis
 * applies, it first moves past that point by the hysteresis amounts, so the final approach always
 * comes from the same side. Both moves go through the given ISamplePositioner and are awaited in
 * order.
 */
namespace ElvoTra.COM.Positioner
{
    using System.Threading;
    using System.Threading.Tasks;

    public static class SamplePositionerOffsetAndHysteresisCorrectionBehavior
    {
        public static async Task MoveTo(ISamplePositioner samplePositioner, SamplePositionerPosition position, OffsetAndHysteresisSettings settings, CancellationToken ct)
        {
            var posWitchOffset = calculatePositionWithOffset(settings, position);

            // Skipped when hysteresis is off or both hysteresis values are zero. Example: target
            // (100, 200), offset (5, -5) and hysteresis (10, 10) move first to (115, 205) and then
            // to (105, 195).
            if (hasHysteresisCorrection(settings))
            {
                var posWitchOffsetAndHysteresisCorrection = calculatePositionWithHysteresisCorrection(settings, posWitchOffset);

                await samplePositioner.MoveTo(posWitchOffsetAndHysteresisCorrection, ct).ConfigureAwait(false);
            }

            await samplePositioner.MoveTo(posWitchOffset, ct).ConfigureAwait(false);
        }

        private static SamplePositionerPosition calculatePositionWithOffset(OffsetAndHysteresisSettings settings, SamplePositionerPosition position)
        {
            if (settings.UseOffset)
            {
                return new SamplePositionerPosition(position.X + settings.XOffset, position.Y + settings.YOffset);
            }

            return position;
        }

        private static bool hasHysteresisCorrection(OffsetAndHysteresisSettings settings)
        {
            return settings.UseHysteresis && !(settings.XHysteresis == 0 && settings.YHysteresis == 0);
        }

        private static SamplePositionerPosition calculatePositionWithHysteresisCorrection(OffsetAndHysteresisSettings settings, SamplePositionerPosition position)
        {
            return new SamplePositionerPosition(position.X + settings.XHysteresis, position.Y + settings.YHysteresis);
        }
    }
}
